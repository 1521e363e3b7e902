/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.ViewModels.Pages;

namespace DorbeTix.Views.Pages;

public partial class AfterSalesView : UserControl
{
    public AfterSalesView()
    {
        // Builds the controls declared in XAML, so they exist only after this call returns.
        InitializeComponent();
    }
}
