/*
 * Runs the auto-install page: a tab strip of printer views plus a slot for a message box. The
 * constructor stores its services, creates SelectTabCommand and registers ShowView with the global
 * view-switch event, then runs InitBinding. InitTabItem builds four tabs and initializes each
 * tab's content. When nothing is shown yet, it makes the first tab visible; otherwise it calls
 * SelectShownTab. CurrentContent and CurrentFunctionButton hold the visible tab's content and its
 * button panel, and CurrentMessageBox holds whatever ShowView last received.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DorbeTix.Logs;
using DorbeTix.Models;
using DorbeTix.ViewModels.Controls;
using DorbeTix.Helpers.Extensions;


#pragma warning disable CS0169 // The field is never used
#pragma warning disable CS8618

namespace DorbeTix.ViewModels.Pages;

public partial class AutoInstallViewModel : ViewModelBase
{
    private ViewModelBase _currentContent;
    private ViewModelBase _currentFunctionButton;
    private ViewModelBase _currentMessageBox;

    private GlobalVariable _globalVariable;
    private IGlobalEvent _globalEvent;
    private readonly LogHelper _logHelper;
    private HttpDown _httpDown;
    public ObservableCollection<string> CmbModelList { get; set; } = new ObservableCollection<string>();
    public ObservableCollection<string> SearchResultList { get; set; } = new ObservableCollection<string>();
    private ObservableCollection<TabItemViewModel> _tabItems;

    /// <summary>
    /// Setting this through SetProperty raises change notification, so replacing the whole
    /// collection in InitTabItem refreshes the bound tab strip.
    /// </summary>
    public ObservableCollection<TabItemViewModel> TabItems
    {
        get => _tabItems;
        set => SetProperty(ref _tabItems, value);
    }

    public ViewModelBase CurrentMessageBox
    {
        get => _currentMessageBox;
        set => SetProperty(ref _currentMessageBox, value);
    }

    public ICommand SelectTabCommand { get; }

    public AutoInstallViewModel(LogHelper logHelper, GlobalVariable globalVariable, IGlobalEvent globalEvent,
        HttpDown httpDown, PrinterHelper printerHelper)
    {
        _globalVariable = globalVariable;
        _logHelper = logHelper;
        _globalEvent = globalEvent;
        _httpDown = httpDown;
        SelectTabCommand = new RelayCommand<TabItemViewModel>(OnSelectTab);
        // After this call, any view-switch event naming "AutoInstallViewModel" puts its view model
        // into CurrentMessageBox.
        _globalEvent.Bind_ViewSwitchCalk(ShowView, true);
        InitBinding();
        _httpDown = httpDown;
    }

    public override async Task InitTabItem()
    {
        await Task.Delay(1);
        TabItems =
        [
            new TabItemViewModel
            {
                // Tab titles come from language keys through GetLanguage, read with the current
                // global settings.
                Header = "Local_Printer".GetLanguage(_globalVariable),
                Content = App.Host.Services.GetRequiredService<LocalPrinterViewModel>(),
                FunctionButton = App.Host.Services.GetRequiredService<LocalPrinterFunctionViewModel>()
            },
            new TabItemViewModel
            {
                Header = "Cloud_Printer".GetLanguage(_globalVariable),
                Content = App.Host.Services.GetRequiredService<CloudPrinterViewModel>(),
                FunctionButton = App.Host.Services.GetRequiredService<CloudPrinterFunctionViewModel>()
            },
            new TabItemViewModel
            {
                Header = "Network_Printer".GetLanguage(_globalVariable),
                Content = App.Host.Services.GetRequiredService<NetworkPrinterViewModel>(),
                FunctionButton = App.Host.Services.GetRequiredService<NetworkPrinterFunctionViewModel>()
            },
            new TabItemViewModel
            {
                Header = "Manual_Install_Driver".GetLanguage(_globalVariable),
                Content = new ManualInstallViewModel(_logHelper, _globalVariable, GlobalData.AppConfig.DicModelInfo, _httpDown,
                    App.Host.Services.GetRequiredService<PublicHelper>())
            }
        ];

        // Each tab's content is initialized here. The manual-install tab has no FunctionButton, so
        // showing it leaves no button panel.
        foreach (var tabItem in TabItems)
        {
            tabItem.Content?.InitTabItem();
        }

        // On first load CurrentContent is still null, so the first tab is marked selected and its
        // content and buttons are shown. If a page is already showing, SelectShownTab runs
        // instead.
        if (TabItems.Count > 0 && CurrentContent == null)
        {
            TabItems[0].IsSelected = true;
            CurrentContent = TabItems[0].Content;
            CurrentFunctionButton = TabItems[0].FunctionButton;
            // Binding is set up only for the content that is made visible.
            CurrentContent?.InitBinding();
        }
        else
        {
            SelectShownTab();
        }
    }

    public override void InitBinding()
    {
        base.InitBinding();
    }

    public Task ShowView(ViewModelBase viewModelBase, string viewModelName)
    {
        // Requests for other view names are ignored, so one global event can serve several pages.
        if (viewModelName == "AutoInstallViewModel")
        {
            CurrentMessageBox = viewModelBase;
            CurrentMessageBox?.InitBinding();
        }

        // Nothing here awaits, so a completed task fits the handler's Task signature.
        return Task.CompletedTask;
    }
}
