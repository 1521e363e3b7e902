/*
 * Code-behind for an Avalonia user control; its constructor loads the XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages;

public partial class NetworkPrinterView : UserControl
{
    public NetworkPrinterView()
    {
        // Builds the control tree from the paired XAML markup.
        InitializeComponent();
    }
}
