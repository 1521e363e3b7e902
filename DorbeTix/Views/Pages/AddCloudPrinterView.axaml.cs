/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;

namespace DorbeTix.Views.Pages;

public partial class AddCloudPrinterView : UserControl
{
    public AddCloudPrinterView()
    {
        InitializeComponent();
    }
}
