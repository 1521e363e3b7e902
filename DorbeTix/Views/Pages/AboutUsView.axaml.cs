/*
 * Avalonia user control whose constructor just loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages
{
    public partial class AboutUsView : UserControl
    {
        public AboutUsView()
        {
            // Without this call, the control's markup content never appears.
            InitializeComponent();
        }
    }
}
