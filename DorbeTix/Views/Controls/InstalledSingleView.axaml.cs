/*
 * Avalonia user control whose constructor only loads its XAML-declared layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace DorbeTix.Views.Controls;

public partial class InstalledSingleView : UserControl
{
    public InstalledSingleView()
    {
        // Builds the child controls declared in the XAML.
        this.InitializeComponent();
    }
}
