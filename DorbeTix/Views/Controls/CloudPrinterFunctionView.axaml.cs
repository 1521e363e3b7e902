/*
 * Avalonia user control whose code-behind only builds its view.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls;

public partial class CloudPrinterFunctionView:UserControl
{
    public CloudPrinterFunctionView()
    {
        // Loads the control's paired XAML markup into this instance.
        this.InitializeComponent();
    }
}
