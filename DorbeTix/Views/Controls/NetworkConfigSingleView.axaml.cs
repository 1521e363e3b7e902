/*
 * Avalonia user control code-behind that only loads its XAML-defined layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using DorbeTix.Helpers.Converters;

namespace DorbeTix.Views.Controls;

public partial class NetworkConfigSingleView : UserControl
{
    public NetworkConfigSingleView()
    {
        // Builds the control tree from the paired XAML markup.
        InitializeComponent();
    }
}
