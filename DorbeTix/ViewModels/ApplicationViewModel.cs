/*
 * Provides two commands that reach the desktop lifetime's main window: one restores, shows and
 * focuses it, and the other requests application shutdown.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.Input;

namespace DorbeTix.ViewModels;

public partial class ApplicationViewModel : ViewModelBase
{
    [RelayCommand]
    private static void TrayIconClicked()
    {
        var window = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
        // Resetting the state first makes a minimized window come back at normal size before Show
        // and Activate.
        window.WindowState = WindowState.Normal;
        window.Show();
        window.Activate();
    }

    [RelayCommand]
    private static void Exit()
    {
        ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).TryShutdown();
    }
}
