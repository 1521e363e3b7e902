/*
 * Builds the two tabs of the cloud label page, the barcode label page and the cloud collection
 * page, by resolving them from the service container and initialising each one. The first load
 * selects the first tab and makes its content current, while any later load defers to the base
 * SelectShownTab. Unlike the firmware page, it sets no function button and does not call
 * InitBinding on the default content.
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
/// 云标签视图模型
/// </summary>
public class RenvoroLabelViewModel : ViewModelBase
{
    #region 属性

    private GlobalVariable _globalVariable;

    //顶部Tab选项集
    private ObservableCollection<TabItemViewModel> _tabItems;
    //当前Tab内容
    private ViewModelBase _currentContent;
    public ICommand SelectTabCommand { get; }
    #endregion

    public RenvoroLabelViewModel(GlobalVariable globalVariable)
    {
        _globalVariable = globalVariable;
        SelectTabCommand = new RelayCommand<TabItemViewModel>(OnSelectTab);
    }


    /// <summary>
    /// 初始化TabItem
    /// </summary>
    public override async Task InitTabItem()
    {
        await Task.Delay(1);
        // Headers are looked up once here through GetLanguage, so they stay fixed until
        // InitTabItem runs again.
        TabItems = new ObservableCollection<TabItemViewModel>
            {
                //条码云标签
                new (){ Header = "Renvoro_Tag".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<RenvoroTagViewModel>() },
                //云采
                new (){ Header = "Renvoro_Cloud_Collection".GetLanguage(_globalVariable), Content = App.Host.Services.GetRequiredService<RenvoroCloudCollectionViewModel>() }
            };
        foreach (var item in TabItems)
        {
            // Not awaited, as on the firmware page, so child initialisation may overlap the tab
            // selection below.
            item.Content?.InitTabItem();
        }

        //默认选中第一项
        if (TabItems.Count > 0 && CurrentContent == null)
        {
            TabItems[0].IsSelected = true;
            CurrentContent = TabItems[0].Content;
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
