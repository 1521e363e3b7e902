/*
 * Avalonia user control code-behind that only loads its XAML layout on construction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Forms;

public partial class LANNetworkConfigurationView : UserControl
{
    public LANNetworkConfigurationView()
    {
        InitializeComponent();
    }
}
