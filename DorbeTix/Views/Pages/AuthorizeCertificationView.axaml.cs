/*
 * Avalonia user control whose constructor only loads the layout declared in its XAML markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages
{
    public partial class AuthorizeCertificationView : UserControl
    {
        public AuthorizeCertificationView()
        {
            this.InitializeComponent();
        }
    }
}
