/*
 * Code-behind for an Avalonia user control whose content is defined in markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages
{
    public partial class FirmwareUpgradeView : UserControl
    {
        public FirmwareUpgradeView()
        {
            // Loads the control's markup-defined content.
            this.InitializeComponent();
        }
    }
}
