/*
 * Avalonia user control code-behind; its constructor only loads the markup layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class RemoteInstallServiceView : UserControl
{
    public RemoteInstallServiceView()
    {
        // Loads the generated markup so the control's elements exist before use.
        InitializeComponent();
    }
}
