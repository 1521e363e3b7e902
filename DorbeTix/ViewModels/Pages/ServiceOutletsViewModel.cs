/*
 * Lists after-sales service outlets for a chosen model and province. The constructor starts
 * loading the province list, led by a localized "all" entry, and the model list. The text box
 * filters models into SearchModels for a dropdown. Setting SelectedModel or SelectedProvince
 * starts SearchByModelsAsync, which maps the model to its first middle class and fetches that
 * class's outlets. It keeps the outlets of the chosen province, or all of them for the first
 * entry. A shared CancellationTokenSource marks the newest search, so older searches add nothing
 * and leave the loading flags alone.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Helpers.Localizer;
using DorbeTix.Logs;
using DorbeTix.Model;
using DorbeTix.Models;
using DorbeTix.ViewModels.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Pages
{
    public partial class ServiceOutletsViewModel:ViewModelBase
    {
        private readonly GlobalVariable _globalVariable;
        private readonly LogHelper _logHelper;

        /// <summary>
        /// Replaced on each search; the instance held here identifies the newest search.
        /// </summary>
        private CancellationTokenSource _searchCancellationTokenSource;

        private string _selectedModel;
        private RegionItemModel _selectedProvince;
        private string _searchText;
        private bool _isLoading;
        private bool _hasNoResults;


        public string SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                // A null model is ignored, so the previous choice and its outlets stay. Copying
                // the model into SearchText shows it in the text box.
                if (value != null && SetProperty(ref _selectedModel, value))
                {
                    SearchText = value;
                    // The search is not awaited, so quick changes can start overlapping searches;
                    // only the newest one fills ServiceOutlets.
                    SearchByModelsAsync();
                }
            }
        }

        public RegionItemModel SelectedProvince
        {
            get { return _selectedProvince; }
            set
            {
                // Null is accepted and starts a search that only clears the list.
                if (SetProperty(ref _selectedProvince, value))
                {
                    SearchByModelsAsync();
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool HasNoResults
        {
            get { return _hasNoResults; }
            set { SetProperty(ref _hasNoResults, value); }
        }
        /// <summary>
        /// 型号列表
        /// </summary>
        public ObservableCollection<string> Models { get; } = new ObservableCollection<string>();
        /// <summary>
        /// 查询后型号列表
        /// </summary>
        public ObservableCollection<string> SearchModels { get; } = new ObservableCollection<string>();

        /// <summary>
        /// 省份列表
        /// </summary>
        public ObservableCollection<RegionItemModel> Provinces { get; } = new ObservableCollection<RegionItemModel>();
        /// <summary>
        /// 服务网点
        /// </summary>
        public ObservableCollection<ServiceOutlet> ServiceOutlets { get; } = new ObservableCollection<ServiceOutlet>();


        public ServiceOutletsViewModel(GlobalVariable globalVariable, LogHelper logHelper)
        {
            _globalVariable = globalVariable;
            _logHelper = logHelper;
            _searchCancellationTokenSource = new CancellationTokenSource();
            // Path.Combine with an empty first part returns the second part unchanged, so the log
            // path is just Logs/ServiceOutlets.
            _logHelper.Init(Path.Combine("", "Logs/ServiceOutlets"), "ServiceOutletsViewModel", ".log");
            // Started without awaiting; its errors are caught and logged inside, and the lists
            // fill in later.
            InitializeDataAsync();
        }

        /// <summary>
        /// 异步加载筛选以及型号级联数据
        /// </summary>
        /// <returns></returns>
        private async Task InitializeDataAsync()
        {
            try
            {
                // The "all" entry always comes first; SearchOutletsAsync tells it apart by
                // position, not by text.
                var allProvinces = new ObservableCollection<RegionItemModel>()
                {
                    new RegionItemModel { Name = StringEx.GetLanguage("All_Provinces_Regions", _globalVariable) }
                };
                //添加省份
                var provinces = await AuthorizeHelper.GetRegionsAsync();
                foreach (var province in provinces)
                {
                    allProvinces.Add(province);
                }
                #region 添加机型数据
                // Both fetches finish before the UI is touched, so a failure in either leaves both
                // lists as they were and is only logged.
                var models = await HttpHelper.GetModels();
                #endregion
                // 使用 Dispatcher 将更新 UI。必须切换到UI线程
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Provinces.Clear();
                    foreach (var item in allProvinces)
                    {
                        Provinces.Add(item);
                    }
                    // Selecting the "all" entry starts a search; with no model chosen yet, it just
                    // clears the outlets.
                    SelectedProvince = Provinces.FirstOrDefault();
                    // A null or empty model result keeps any models already loaded.
                    if (models != null && models.Count > 0)
                    {
                        Models.Clear();
                        Models.AddRange(models);
                    }
                });
            }
            catch (Exception ex)
            {
                _logHelper.WriteError("ServiceOutletsViewModel", ex);
            }
        }

        public override void InitBinding()
        {
            base.InitBinding();
            // Runs each time the page is shown. Only the text is cleared, so SelectedModel and the
            // listed outlets remain and no search starts.
            SearchText = string.Empty;//查询文本置空
        }

        /// <summary>
        /// 按型号查询网点
        /// </summary>
        public async Task SearchByModelsAsync()
        {
            // A newer search (the setters start one on each change) stops the running one from
            // adding outlets, and only the newest sets the loading and no-result states.
            _searchCancellationTokenSource.Cancel();
            var search = _searchCancellationTokenSource = new CancellationTokenSource();
            // The busy flag is raised only when the search will query the server.
            IsLoading = !string.IsNullOrEmpty(SelectedModel) && SelectedProvince != null;
            HasNoResults = false;
            try
            {
                // Exceptions pass out to the caller after the finally block runs; RefreshList logs
                // them, while the setters do not await the call.
                await SearchOutletsAsync(search.Token);
            }
            finally
            {
                // Example: a search for model A is still waiting when model B starts one. When A
                // ends, its source is no longer current, so it leaves IsLoading and HasNoResults
                // to B's search.
                if (search == _searchCancellationTokenSource)
                {
                    IsLoading = false;
                    // No-result is shown only when both filters were set and nothing was added.
                    HasNoResults = !string.IsNullOrEmpty(SelectedModel) && SelectedProvince != null && ServiceOutlets.Count == 0;
                }
            }
        }

        private async Task SearchOutletsAsync(CancellationToken token)
        {
            // Cleared synchronously before the first await, so each new search starts from an
            // empty list.
            ServiceOutlets.Clear();//清空列表
            if (string.IsNullOrEmpty(SelectedModel) || SelectedProvince == null)
            {
                return;
            }

            var models = await HttpHelper.GetMiddleClassByModel(SelectedModel);
            // Checked after every await: once a newer search has started, this one returns before
            // adding anything.
            if (token.IsCancellationRequested) return;

            if (models == null || models.Count == 0)
            {
                return;
            }
            // Only the first middle class returned for the model is searched.
            var list = await HttpHelper.GetWXList(models[0]);
            if (token.IsCancellationRequested) return;
            if (list == null || list.Count == 0)
            {
                return;
            }
            // The "all" entry is the first one, whatever language its text was built in.
            if (SelectedProvince == Provinces.FirstOrDefault())
            {
                var temp = list?.ToList();
                if (temp == null || temp.Count == 0)
                {
                    return;
                }
                foreach (var outlet in temp)
                {
                    // Keeps the first outlet for each id; for ids 5, 7, 5 only two outlets are
                    // added.
                    if (!ServiceOutlets.Any(o => o.id == outlet.id)) // 防止重复
                    {
                        ServiceOutlets.Add(outlet);
                    }
                }
            }
            else
            {
                // Exact match of each outlet's province text against the chosen province name.
                var temp = list?.Where(r => r.province == SelectedProvince.Name).ToList();
                //特殊处理福建省
                if (SelectedProvince.Name == "福建省" && (temp == null || temp.Count == 0))
                {
                    list = await HttpHelper.GetWXList("04001002");//按福建
                    if (token.IsCancellationRequested) return;
                    foreach (var outlet in list)
                    {
                        if (!ServiceOutlets.Any(o => o.id == outlet.id)) // 防止重复
                        {
                            ServiceOutlets.Add(outlet);
                        }
                    }                    
                    return;
                }

                if (temp == null || temp.Count == 0)
                {
                    return;
                }
                foreach (var outlet in temp)
                {
                    if (!ServiceOutlets.Any(o => o.id == outlet.id)) // 防止重复
                    {
                        ServiceOutlets.Add(outlet);
                    }
                }
            }
        }

        /// <summary>
        /// 切换显示
        /// </summary>
        /// <returns></returns>
        [RelayCommand]
        public async Task TextInput()
        {
            // Empty text clears the suggestions at once. Otherwise, after 200 ms, SearchModels
            // gets every model containing the text, ignoring case, so "ab" matches "XAB-1".
            // Earlier calls are not cancelled; each still fills the list after its own delay.
            try
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    SearchModels.Clear();
                    return;
                }
                await Task.Delay(200);
                var temp = Models.Where(r => r.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToList();
                SearchModels.Clear();
                SearchModels.AddRange(temp);
            }
            catch (Exception ex)
            {
                _logHelper.WriteError("ServiceOutletsViewModel", ex);
            }
        }
        [RelayCommand]
        public async Task ToggleDropdown()
        {
            try
            {
                // Opening with empty text lists every model; otherwise the list shows the same
                // case-insensitive matches as TextInput.
                await Task.Delay(200);
                if (string.IsNullOrEmpty(SearchText))
                {
                    SearchModels.Clear();//先清空在加载
                    SearchModels.AddRange(Models.ToList());
                    return;
                }
                var temp = Models.Where(r => r.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToList();
                SearchModels.Clear();  // 清空之前的结果
                SearchModels.AddRange(temp);
            }
            catch (Exception ex)
            {
                _logHelper.WriteError("ServiceOutletsViewModel", ex);
            }
        }

        [RelayCommand]
        public async Task RefreshList()
        {
            try
            {
                // Without a chosen model nothing is refetched; the search's own exceptions are
                // logged here.
                if (!string.IsNullOrEmpty(SelectedModel))
                {
                    await SearchByModelsAsync();
                }
            }
            catch (Exception ex)
            {
                _logHelper.WriteError("ServiceOutletsViewModel", ex);
            }
        }
    }
}
