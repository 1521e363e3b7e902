/*
 * Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages
{
    public partial class SelfServiceRepairView : UserControl
    {
        public SelfServiceRepairView()
        {
            InitializeComponent();
        }
    }
}
