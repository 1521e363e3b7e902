/*
 * Code-behind for an Avalonia user control whose content is built from its paired XAML markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages
{
    public partial class SelectCustomerTypeView : UserControl
    {
        public SelectCustomerTypeView()
        {
            this.InitializeComponent();
        }
    }
}
