/*
 * Backs the local-printer panel: a searchable model picker filled from the model names in
 * GlobalData.AppConfig.DicModelInfo, plus commands that pass installing, searching and view
 * switching to IGlobalEvent. Typing filters CmbModelList into SearchResultList and opens the
 * drop-down. Opening the drop-down with empty input shows every model. Choosing a result copies it
 * into InputText and closes the drop-down.
 */
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.Models.BaseConfigs;
using DorbeTix.ViewModels.Forms;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace DorbeTix.ViewModels.Controls;

/// <summary>
/// LocalPrinterFunctionViewModel
/// </summary>
public partial class LocalPrinterFunctionViewModel : ViewModelBase
{
    #region Definition

    private IGlobalEvent _globalEvent;

    public ObservableCollection<string> CmbModelList { get; set; } = new ObservableCollection<string>();

    public ObservableCollection<string> SearchResultList { get; set; } = new ObservableCollection<string>();

    private string _searchResultSelected;
    public string SearchResultSelected
    {
        get => _searchResultSelected;
        set
        {
            // A null selection is ignored, so the stored selection, InputText and the drop-down
            // state keep their values.
            if (value != null)
            {
                SetProperty(ref _searchResultSelected, value);
                InputText = value;
                IsDropDownOpen = false;
            }
        }
    }

    private bool _isDropDownOpen;

    public bool IsDropDownOpen
    {
        get => _isDropDownOpen;
        set
        {
            SetProperty(ref _isDropDownOpen, value);
        }
    }

    private string _inputText;

    public string InputText
    {
        get => _inputText;
        set
        {
            SetProperty(ref _inputText, value);
        }
    }

    #endregion Definition

    #region Constructors

    public LocalPrinterFunctionViewModel(IGlobalEvent globalEvent)
    {
        _globalEvent = globalEvent;
        InitBinding();
    }

    #endregion Constructors

    #region Methods

    public override void InitBinding()
    {
        // The model list is filled only once, in dictionary enumeration order; models added to
        // DicModelInfo afterwards won't appear here because the list is no longer empty.
        if (CmbModelList.Count == 0)
        {
            var modelList = new List<string>();
            foreach (KeyValuePair<string, Helpers.PostRequest.Data> item in GlobalData.AppConfig.DicModelInfo)
            {
                modelList.Add(item.Key);
            }

            CmbModelList.AddRange(modelList.ToArray());
        }
    }

    #endregion Methods

    #region Commands

    /// <summary>
    /// BluetoothDriverSearch
    /// </summary>
    [RelayCommand]
    public async Task BluetoothDriverSearch()
    {
        // Resolved from the application's service container, so whether this is a fresh instance
        // depends on how the type is registered.
        var targetPage = App.Host.Services.GetRequiredService<BluetoothInstallDriverViewModel>();
        await _globalEvent.Exec_ViewSwitch(targetPage, "AutoInstallViewModel");
    }

    /// <summary>
    /// OneClickInstall
    /// </summary>
    [RelayCommand]
    public async Task OneClickInstall()
    {
        await _globalEvent.Exec_OneInstallClick();
    }

    /// <summary>
    /// Search
    /// </summary>
    [RelayCommand]
    public async Task Search(string inputText)
    {
        await _globalEvent.Exec_Search(inputText);
    }

    /// <summary>
    /// DropDownOpened
    /// </summary>
    [RelayCommand]
    public async Task DropDownOpened()
    {
        await Task.Delay(1);
        // With empty or whitespace input the full model list is shown. Otherwise the results of
        // the last filter stay as they were.
        if (string.IsNullOrWhiteSpace(InputText))
        {
            SearchResultList.Clear();

            SearchResultList.AddRange(CmbModelList);
        }

        // This command toggles the drop-down, so it closes it again if it was already open.
        IsDropDownOpen = !IsDropDownOpen;
    }

    /// <summary>
    /// TextInput
    /// </summary>
    [RelayCommand]
    public async Task TextInput()
    {
        await Task.Delay(1);

        SearchResultList.Clear();

        // Matching is a case-insensitive substring test; for example, "ab" matches both "XAB-1"
        // and "Lab". Null input becomes "", which matches every model.
        SearchResultList.AddRange(CmbModelList.Where(r => r.ToLower().Contains(InputText?.ToLower() ?? "")).ToList());

        // The drop-down opens even when nothing matched.
        IsDropDownOpen = true;
    }

    /// <summary>
    /// OpenSearch
    /// </summary>
    [RelayCommand]
    private async Task OpenSearch()
    {
        await _globalEvent.Exec_DropDownOpened();
    }

    #endregion Commands
}
