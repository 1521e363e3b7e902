/*
 * Code-behind for an Avalonia user control that only builds its markup-defined layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Controls;

public partial class CloudPrinterSingleView : UserControl
{
    public CloudPrinterSingleView()
    {
        // Without this call the control shows none of its markup content.
        InitializeComponent();
    }
}
