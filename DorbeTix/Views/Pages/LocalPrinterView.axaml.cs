/*
 * Code-behind for a control whose constructor resolves a global event service and the main window
 * from the app's service container and caches two named popups.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using DorbeTix.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.Views.Pages;

public partial class LocalPrinterView : UserControl
{
    private Popup _moreOptionsPopup;
    private Popup _searchPopup;
    private MainWindow _mainWindow;
    private readonly IGlobalEvent _globalEvent;

    public LocalPrinterView()
    {
        _globalEvent = App.Host.Services.GetRequiredService<IGlobalEvent>();
        InitializeComponent();
        // This lookup must come after InitializeComponent, which loads the markup that defines
        // these popups.
        _searchPopup = this.FindControl<Popup>("SearchPopup");
        _moreOptionsPopup = this.FindControl<Popup>("MoreOptionsPopup");
        _mainWindow = App.Host.Services.GetRequiredService<MainWindow>();
    }
}
