/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace DorbeTix.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Builds the child controls declared in the matching AXAML file.
        InitializeComponent();
    }
}
