/*
 * Builds the page's tab list, here a single tab whose content view model comes from the
 * application's service container, and initialises each tab's content before selecting a tab. The
 * first tab is selected only when nothing is shown yet; otherwise SelectShownTab works on the
 * rebuilt list.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DorbeTix.ViewModels.Pages;

public class PrintDiagnosisViewModel : ViewModelBase
{
    private GlobalVariable _globalVariable;

    public ICommand SelectTabCommand { get; }

    public PrintDiagnosisViewModel(GlobalVariable globalVariable,LogHelper logHelper,PrinterHelper printerHelper)
    {
        _globalVariable = globalVariable;
        // Tab clicks pass the clicked TabItemViewModel to OnSelectTab.
        SelectTabCommand = new RelayCommand<TabItemViewModel>(OnSelectTab);
    }


    public override async Task InitTabItem()
    {
        // Awaiting the delay hands control back to the caller before the tab list is replaced.
        await Task.Delay(1);
        TabItems = new ObservableCollection<TabItemViewModel>
        {
            new()
            {
                Header = "General_Print_Diagnosis".GetLanguage(_globalVariable),
                Content = App.Host.Services.GetRequiredService<GeneralPrintDiagnosisViewModel>()
            }
        };
        foreach (var item in TabItems)
        {
            // Only tab contents that are view models get initialised; other content is left as it
            // is.
            if (item.Content is ViewModelBase vm) vm.InitTabItem();
        }

        // Only pick the first tab when no content is set, so a reinitialisation keeps the user's
        // current tab; the rebuilt tab that holds it is marked selected.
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

    public override void InitBinding()
    {
        base.InitBinding();
    }
}
