/*
 * Avalonia user control code-behind that only loads its XAML-defined layout when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DorbeTix.ViewModels.Pages;

namespace DorbeTix.Views.Controls;

public partial class ETHDriverSingleView : UserControl
{
    public ETHDriverSingleView()
    {
        // Builds the child controls from the markup before anything uses them.
        InitializeComponent();
    }
}
