/*
 * Avalonia user control whose code-behind only loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages;

public partial class CloudUpgradeView : UserControl
{
    public CloudUpgradeView()
    {
        // Builds the controls declared in the paired AXAML file.
        InitializeComponent();
    }
}
