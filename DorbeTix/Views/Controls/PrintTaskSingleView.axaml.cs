/*
 * Avalonia user control whose constructor loads its visual tree from the paired markup file.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls
{
    public partial class PrintTaskSingleView : UserControl
    {
        public PrintTaskSingleView()
        {
            // Without this call, the control would show none of its markup-defined content.
            InitializeComponent();
        }
    }
}
