/*
 * Avalonia page code-behind whose constructor only loads its AXAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class CloudPrinterView : UserControl
{
    public CloudPrinterView()
    {
        InitializeComponent();
    }
}
