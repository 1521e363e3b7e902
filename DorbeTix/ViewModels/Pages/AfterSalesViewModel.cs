/*
 * Hosts the after-sales page as a set of localized tabs whose contents come from the app host's
 * service container. InitTabItem builds four tabs and lets each content page build its own tabs.
 * It then selects either the first tab or the one already shown. Picking the first tab swaps the
 * displayed page. Picking any of the other three opens a fixed web page in the system browser and
 * leaves the current page in place.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.ViewModels.Controls;
using DorbeTix.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorbeTix.ViewModels.Pages
{
    public class AfterSalesViewModel: ViewModelBase
    {
        private GlobalVariable _globalVariable;
        public ICommand SelectTabCommand { get; }

        public AfterSalesViewModel(GlobalVariable globalVariable)
        {
            _globalVariable = globalVariable;
            // Routes tab clicks to the overridden OnSelectTab below.
            SelectTabCommand = new RelayCommand<TabItemViewModel>(OnSelectTab);
        }


        public override async Task InitTabItem()
        {
            // Yields once, so the method completes asynchronously before the list is built.
            await Task.Delay(1);
            // Replacing the whole collection raises one TabItems change. Headers are read in the
            // current language at build time, so a rebuild after a language switch relabels them.
            TabItems = new ObservableCollection<TabItemViewModel>
            {
                new TabItemViewModel{Header=StringEx.GetLanguage("Service_Outlets",_globalVariable),Content =App.Host.Services.GetRequiredService<ServiceOutletsViewModel>()},
                new TabItemViewModel{Header=StringEx.GetLanguage("Self_Service_Repair",_globalVariable),Content = App.Host.Services.GetRequiredService<SelfServiceRepairViewModel>()},
                new TabItemViewModel{Header=StringEx.GetLanguage("Parts_Mall",_globalVariable),Content = App.Host.Services.GetRequiredService<PartsMallViewModel>()},
                new TabItemViewModel{Header=StringEx.GetLanguage("Purchase_Registration",_globalVariable),Content =App.Host.Services.GetRequiredService<PartsMallViewModel>()},
            };

            foreach (var item in TabItems)
            {
                var view = item.Content;
                // Not awaited: each page's InitTabItem runs on its own while this loop continues.
                view?.InitTabItem();
            }

            // The first tab is picked only while nothing is shown, so a rebuild after a language
            // switch keeps the current page, and marks the rebuilt tab of that page selected.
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
        /// Only forwards to the shown page's InitBinding.
        /// </summary>
        public override void InitBinding()
        {
            base.InitBinding();
        }

        /// <summary>
        /// Tabs are matched by reference against TabItems, so InitTabItem must have built all four
        /// first. Selecting a browser tab does not change CurrentContent.
        /// </summary>
        public override void OnSelectTab(TabItemViewModel tabItem)
        {
            if (tabItem != null && tabItem.Content != null)
            {
                if (tabItem == TabItems[1])
                {
                    ProcessStartInfo psi = new ProcessStartInfo()  //系统浏览器打开
                    {
                        FileName = "http://service.example/index.php?g=h5&m=index&a=index",
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                else if (tabItem == TabItems[2])
                {
                    ProcessStartInfo psi = new ProcessStartInfo()  //系统浏览器打开
                    {
                        FileName = "https://shop.example/sales_web/pages/index/index",
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                else if (tabItem == TabItems[3])
                {
                    ProcessStartInfo psi = new ProcessStartInfo()  //系统浏览器打开
                    {
                        FileName = "https://service.example/index.php?g=Printer&m=Index&a=registration",
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                else
                {
                    // Same steps as the base switch: show the page and its function button, then
                    // refresh its bindings.
                    CurrentContent = tabItem.Content;
                    CurrentFunctionButton = tabItem.FunctionButton;
                    CurrentContent.InitBinding();
                }
            }
        }
    }
}
