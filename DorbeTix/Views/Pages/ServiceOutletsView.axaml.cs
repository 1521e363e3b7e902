/*
 * Avalonia code-behind for a page view that only loads its AXAML-declared layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorbeTix.ViewModels.Pages;

namespace DorbeTix.Views.Pages;

public partial class ServiceOutletsView : UserControl
{
    public ServiceOutletsView()
    {
        // Builds the controls declared in the paired AXAML file.
        InitializeComponent();
    }
}
