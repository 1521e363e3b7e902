/*
 * Avalonia user control whose constructor only builds its markup-defined content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DorbeTix.Views.Pages;

public partial class LocalUpgradeView : UserControl
{
    public LocalUpgradeView()
    {
        // Loads the paired XAML; without it the control stays empty.
        InitializeComponent();
    }
}
