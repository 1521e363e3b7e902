/*
 * Builds the two tabs of the firmware upgrade page, cloud upgrade and local upgrade, by resolving
 * each tab's view model from the application's service container and initialising it. On the first
 * load, the first tab is selected, its content and function button become current, and that
 * content's bindings are set up. On later loads, the base class's SelectShownTab picks the tab
 * instead. SelectTabCommand sends tab clicks to the base OnSelectTab.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;


namespace DorbeTix.ViewModels.Pages;
/// <summary>
/// 固件升级视图模型
/// </summary>
public class FirmwareUpgradeViewModel : ViewModelBase
{
    private ObservableCollection<TabItemViewModel> _bottomTabItems;
    private GlobalVariable _globalVariable;
    private readonly IGlobalEvent _globalEvent;

    public ICommand SelectTabCommand { get; }

    public FirmwareUpgradeViewModel(GlobalVariable globalVariable,IGlobalEvent globalEvent)
    {
        _globalVariable = globalVariable;
        _globalEvent = globalEvent;
        SelectTabCommand = new RelayCommand<TabItemViewModel>(OnSelectTab);
    }

    /// <summary>
    /// 初始化TabItem
    /// </summary>
    public override async Task InitTabItem()
    {
        await Task.Delay(1);
        // Only the cloud tab carries a function-button view model; the local tab leaves
        // FunctionButton unset, so selecting it by default would give a null
        // CurrentFunctionButton.
        TabItems = new ObservableCollection<TabItemViewModel>
            {
                //云升级
                new (){ Header = "Cloud_Upgrade".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<CloudUpgradeViewModel>(), FunctionButton=App.Host.Services.GetRequiredService<CloudUpgradeFunctionViewModel>()},
                //本地升级
                new (){ Header = "Local_Upgrade".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<LocalUpgradeViewModel>() }
            };
        foreach (var item in TabItems)
        {
            // Child InitTabItem calls are started without being awaited, so they may still be
            // running when the default tab is chosen below.
            item.Content?.InitTabItem();
        }

        //默认选中第一项
        if (TabItems.Count > 0 && CurrentContent == null)
        {
            TabItems[0].IsSelected = true;
            CurrentContent = TabItems[0].Content;
            CurrentFunctionButton = TabItems[0].FunctionButton;
            CurrentContent?.InitBinding();
        }
        else
        {
            SelectShownTab();
        }
    }

    /// <summary>
    /// 绑定事件
    /// </summary>
    public override void InitBinding()
    {
        base.InitBinding();
    }
}
