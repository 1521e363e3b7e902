using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorbeTix.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Views;

/// <summary>
/// The app's window: a title bar with the remote service, the signed-in user (log in / log out) and
/// close, above MainView. It has no system frame, so the title bar moves it.
/// </summary>
public partial class MainWindow : Window
{
    private readonly IGlobalEvent _globalEvent;

    public MainWindow()
    {
        _globalEvent = App.Host!.Services.GetRequiredService<IGlobalEvent>();
        InitializeComponent();
        TitleBar.PointerPressed += (_, e) =>
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                BeginMoveDrag(e);
        };
        // Any press in the window is handed on, so open drop-downs elsewhere can close.
        AddHandler(PointerPressedEvent, (object? sender, PointerPressedEventArgs e) => _globalEvent.Exec_DropDown(sender, e), RoutingStrategies.Tunnel);
    }
}
