/*
 * Base for page and tab view models, holding the tab list, the page shown and its function button.
 * OnSelectTab shows a tab's content and then calls that page's InitBinding. InitBinding in turn
 * calls InitBinding on whatever that page shows, down the chain. InitTabItem and Exit are empty
 * hooks that subclasses override to build tabs and to clean up.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DorbeTix.ViewModels.Controls;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels
{
    /// <summary>
    /// 把所有界面UI元素事件操作全部放在这处理
    /// </summary>
    public class ViewModelBase : ObservableObject
    {
        private ViewModelBase _currentContent;
        private ViewModelBase _currentFunctionButton;
        private ObservableCollection<TabItemViewModel> _tabItems;

        public ViewModelBase CurrentFunctionButton
        {
            get { return _currentFunctionButton; }
            set { SetProperty(ref _currentFunctionButton, value); }
        }

        public ObservableCollection<TabItemViewModel> TabItems
        {
            get { return _tabItems; }
            set { SetProperty(ref _tabItems, value); }
        }

        public ViewModelBase CurrentContent
        {
            get { return _currentContent; }
            set { SetProperty(ref _currentContent, value); }
        }

        public virtual async Task InitTabItem()
        {

        }

        /// <summary>
        /// After TabItems is rebuilt (e.g. by a language switch) while a page is shown, marks the
        /// rebuilt tab holding that page as selected.
        /// </summary>
        protected void SelectShownTab()
        {
            // Matches by reference, so it finds the page only when the rebuilt list holds the very
            // instance shown; with no match or no list, nothing changes.
            var shown = TabItems?.FirstOrDefault(t => t.Content == CurrentContent);
            if (shown != null) shown.IsSelected = true;
        }

        /// <summary>
        /// 较定UI画布，在最后执行
        /// </summary>
        public virtual void InitBinding()
        {
            // Recurses through nested pages and stops at the first page with nothing shown.
            CurrentContent?.InitBinding();
        }

        /// <summary>
        /// 关闭软件时执行
        /// </summary>
        public virtual void Exit() { }


        // 切换内容方法
        public virtual void OnSelectTab(TabItemViewModel tabItem)
        {
            // A tab with no content is ignored and the current page stays.
            if (tabItem != null && tabItem.Content != null)
            {
                CurrentContent = tabItem.Content;
                CurrentFunctionButton = tabItem.FunctionButton;
                CurrentContent.InitBinding();
            }
        }
    }
}
