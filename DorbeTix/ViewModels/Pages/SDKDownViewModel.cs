/*
 * Runs a page that looks up and downloads SDK files for a chosen product, SDK category and
 * platform. Platforms come from a fixed localized list, while products and categories are fetched
 * with the signed-in token. Each source is kept unfiltered in a private list, and the bound
 * collections show filtered copies under a shared lock. Selecting a product, category or platform
 * triggers Search, which fetches the annex record and picks a download URL for the current
 * language. DownSdk then checks the selections, asks for a folder, streams the file there and
 * records the download. Any command that finds the data unloaded loads it first.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.Logs;
using DorbeTix.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using static DorbeTix.Helpers.HttpHelpers.SDKDownHelper;

namespace DorbeTix.ViewModels.Pages
{
    public partial class SDKDownViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected services: events such as the sign-in prompt, the current language, tip pop-ups
        /// and the log writer.
        /// </summary>
        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;
        private readonly LogHelper _logHelper;
        /// <summary>
        /// Set to true only after all three lists have loaded. The commands check it and call
        /// InitializeDataAsync first when it is false, so a page opened while signed out retries
        /// loading later.
        /// </summary>
        private bool _isDataInitialized = false;
        private string? _selectedProductInfo;
        public string? SelectedProduct
        {
            get => _selectedProductInfo;
            set
            {
                // A null value is ignored, so clearing the selection leaves the previous product,
                // search text and annex result in place.
                if (value != null)
                {
                    SetProperty(ref _selectedProductInfo, value, "SelectedProduct");
                    // Copies the chosen name into the product search text. The SearchText setter
                    // only stores the value and does not filter by itself.
                    SearchText = value;
                    // The returned task is not awaited, so the setter returns before the annex
                    // lookup finishes.
                    Search();
                }
            }
        }
        private CategoryItem? _selectedCategory;
        public CategoryItem? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (value != null)
                {
                    SetProperty(ref _selectedCategory, value, nameof(SelectedCategory));
                    // Mirrors the category name into its search text. Search then uses this
                    // category's id together with the selected product.
                    SearchCategoryText = value.name;
                    Search();
                }
            }
        }
        private PlatformItem? _selectedPlatform;
        public PlatformItem? SelectedPlatform
        {
            get => _selectedPlatform;
            set
            {
                if (value != null)
                {
                    SetProperty(ref _selectedPlatform, value);
                    // The platform name fills its search text, but Search passes no platform to
                    // the annex lookup, so the result depends only on category and product.
                    SearchPlatformText = value.name;
                    Search();
                }
            }
        }
        private SDKAnnexInfo? _sDKAnnexInfo;
        public SDKAnnexInfo? SDKAnnexInfo
        {
            get => _sDKAnnexInfo;
            set => SetProperty(ref _sDKAnnexInfo, value);
        }
        /// <summary>
        /// Within this class these collections are only cleared and refilled, never reassigned, so
        /// bindings keep the same instances.
        /// </summary>
        public ObservableCollection<ProductInfo> Products { get; set; } = new ObservableCollection<ProductInfo>();
        public ObservableCollection<CategoryItem> Categorys { get; set; } = new ObservableCollection<CategoryItem>();
        public ObservableCollection<PlatformItem> Platforms { get; set; } = new ObservableCollection<PlatformItem>();
        private string _description = "";
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value, nameof(Description));
        }
        /// <summary>
        /// Computed from SDKAnnexInfo with no setter of its own, so Search raises its change
        /// notification by hand.
        /// </summary>
        public string? SDKUrl { get => SDKAnnexInfo?.name; }
        private string? _sDKName;
        public string? SDKName
        {
            get => _sDKName;
            set => SetProperty(ref _sDKName, value, nameof(SDKName));
        }
        private string? _searchText;
        public string? SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }
        private string? _searchCategoryText;
        public string? SearchCategoryText
        {
            get => _searchCategoryText;
            set => SetProperty(ref _searchCategoryText, value);
        }
        private string? _searchPlatformText;
        public string? SearchPlatformText
        {
            get => _searchPlatformText;
            set => SetProperty(ref _searchPlatformText, value);
        }

        // 添加锁对象用于线程安全
        private readonly object lockObject = new object();

        // 添加原始数据存储
        private List<ProductInfo> _allProducts = new List<ProductInfo>();
        private List<CategoryItem> _allCategories = new List<CategoryItem>();
        private List<PlatformItem> _allPlatforms = new List<PlatformItem>();

        /// <summary>
        /// Holds the product names of whatever Products currently shows, and is refilled whenever
        /// the products are loaded or filtered.
        /// </summary>
        public ObservableCollection<string?> SearchModels { get; set; } = new ObservableCollection<string?>();
        public SDKDownViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable, PublicHelper publicHelper, LogHelper logHelper)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
            _logHelper = logHelper;

            // Combining an empty string with the relative folder leaves just "Logs/SDKDown", so
            // logs go under the working directory.
            _logHelper.Init(Path.Combine(@"", "Logs/SDKDown"), $"SDKDownViewModel", ".log");
        }

        public override void InitBinding()
        {
            _ = InitializeDataAsync();
        }

        private async Task InitializeDataAsync()
        {
            // When no user is signed in, only the sign-in prompt is raised and the flag stays
            // false.
            if (string.IsNullOrEmpty(SignInPublic.userName))
            {
                _globalEvent.Exec_Signin();
                return;
            }

            // The three loads run one after another. Products and categories use the sign-in
            // token, while platforms need no request.
            await LoadPlatformsAsync();
            await LoadProductsAsync();
            await LoadCategoriesAsync();

            _isDataInitialized = true;
        }

        private async Task LoadPlatformsAsync()
        {
            // Fixed ids 1 to 6 with names looked up from localization keys. The method awaits
            // nothing and so completes synchronously.
            var platforms = new List<PlatformItem>
    {
        new PlatformItem() { id = 1, name = "Platform_MiniProgram".GetLanguage(_globalVariable) },
        new PlatformItem() { id = 2, name = "Platform_PC".GetLanguage(_globalVariable) },
        new PlatformItem() { id = 3, name = "Platform_Android".GetLanguage(_globalVariable) },
        new PlatformItem() { id = 4, name = "Platform_iOS".GetLanguage(_globalVariable) },
        new PlatformItem() { id = 5, name = "Platform_Web".GetLanguage(_globalVariable) },
        new PlatformItem() { id = 6, name = "Platform_HarmonyOS".GetLanguage(_globalVariable) },
    };

            // 保存原始平台数据
            _allPlatforms = platforms;

            // Clear and AddRange run under the same lock the filters use, so a filter cannot run
            // while the collection is half rebuilt.
            lock (lockObject)
            {
                Platforms.Clear();
                Platforms.AddRange(platforms);
            }
        }

        private async Task LoadProductsAsync()
        {
            // The same list instance becomes both the unfiltered source and the first contents of
            // Products.
            var listProduct = await GetProduct(SignInPublic.token);

            // 保存原始产品数据
            _allProducts = listProduct;

            lock (lockObject)
            {
                Products.Clear();
                Products.AddRange(listProduct);
                SearchModels.Clear();
                // Seeds the name list from the full product set.
                SearchModels.AddRange(listProduct.Select(p => p.product_name));
            }
        }

        private async Task LoadCategoriesAsync()
        {
            var listCat = await GetCategoryList(SignInPublic.token);

            // Chooses the name column by language: Chinese for zh-CN, English for en-US, and
            // Chinese for any other language. Categories lacking a name in that language are
            // dropped; for example, a category whose en_name is null does not appear under en-US.
            var filteredCategorys = _globalVariable.LanguageTypeDefault.Name switch
            {
                "zh-CN" => listCat.Where(w => w.cn_name != null).Select(s => new CategoryItem()
                {
                    id = s.id,
                    pid = s.pid,
                    name = s.cn_name
                }).ToList(),
                "en-US" => listCat.Where(w => w.en_name != null).Select(s => new CategoryItem()
                {
                    id = s.id,
                    pid = s.pid,
                    name = s.en_name
                }).ToList(),
                _ => listCat.Where(w => w.cn_name != null).Select(s => new CategoryItem()
                {
                    id = s.id,
                    pid = s.pid,
                    name = s.cn_name
                }).ToList()
            };

            // 保存原始类别数据
            _allCategories = filteredCategorys;

            lock (lockObject)
            {
                Categorys.Clear();
                Categorys.AddRange(filteredCategorys);
            }
        }

        [RelayCommand]
        public async Task RefreshList()
        {
            // On first use this only initializes and returns, since a reload would repeat the same
            // work.
            if (!_isDataInitialized)
            {
                await InitializeDataAsync();
                return;
            }

            // A signed-out user gets emptied lists and the sign-in prompt instead of a reload.
            if (string.IsNullOrEmpty(SignInPublic.userName))
            {
                ClearAllData();
                _globalEvent.Exec_Signin();
                return;
            }

            await ReloadAllDataAsync();
        }

        private async Task ReloadAllDataAsync()
        {
            // ClearAllData takes no lock itself, so the caller takes it here. The loads afterwards
            // lock on their own, and because C# locks are re-entrant on the same thread, nesting
            // them is allowed.
            lock (lockObject)
            {
                ClearAllData();
            }

            await LoadPlatformsAsync();
            await LoadProductsAsync();
            await LoadCategoriesAsync();

            // Re-applies any non-empty search texts to the fresh data, so a refresh keeps the
            // user's current filtering.
            ApplyCurrentFilters();
        }

        private void ClearAllData()
        {
            Products.Clear();
            SearchModels.Clear();
            Categorys.Clear();
            Platforms.Clear();

            // Clears the source lists as well, so a filter that runs before the reload finishes
            // matches nothing.
            _allProducts.Clear();
            _allCategories.Clear();
            _allPlatforms.Clear();
        }

        private void ApplyCurrentFilters()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                FilterProducts(SearchText);
            }

            if (!string.IsNullOrEmpty(SearchCategoryText))
            {
                FilterCategories(SearchCategoryText);
            }

            if (!string.IsNullOrEmpty(SearchPlatformText))
            {
                FilterPlatforms(SearchPlatformText);
            }
        }

        [RelayCommand]
        public async Task Search()
        {
            if (!_isDataInitialized)
            {
                await InitializeDataAsync();
            }

            // A lookup needs both a category and a product. Until both are chosen, Search only
            // performs the lazy initialization.
            if (SelectedCategory?.id != null && SelectedProduct != null)
            {
                // The product id is found by name in the currently shown Products. If a filter has
                // hidden that product, productId is null.
                var productId = Products.FirstOrDefault(r => r.product_name == SelectedProduct)?.id;
                SDKAnnexInfo = await GetPlatformList(SignInPublic.token, SelectedCategory?.id, productId);

                if (SDKAnnexInfo != null)
                {
                    // The download URL is written into the record's name field, choosing cn or en
                    // by language with Chinese as the fallback. SDKUrl and the download log both
                    // read this field.
                    SDKAnnexInfo.name = _globalVariable.LanguageTypeDefault.Name switch
                    {
                        "zh-CN" => SDKAnnexInfo.cn_annex_url,
                        "en-US" => SDKAnnexInfo.en_annex_url,
                        _ => SDKAnnexInfo.cn_annex_url,
                    };

                    // Keeps the text after the last slash as the display name; for example, a name
                    // of files/v2/sdk.zip yields sdk.zip. When there is no slash, LastIndexOf
                    // returns -1, so the start index is 0 and the whole string is kept.
                    SDKName = SDKAnnexInfo.name?.Substring(SDKAnnexInfo.name.LastIndexOf('/') + 1);
                }
                else
                {
                    SDKAnnexInfo = null;
                    SDKName = null;
                }
                // Raised on both branches so the bound URL refreshes even when no record was
                // found.
                OnPropertyChanged("SDKUrl");
            }
        }

        [RelayCommand]
        public async Task TextInput()
        {
            try
            {
                if (!_isDataInitialized)
                {
                    await InitializeDataAsync();
                }

                // Empty input restores every product from the unfiltered list instead of
                // filtering.
                if (string.IsNullOrEmpty(SearchText))
                {
                    lock (lockObject)
                    {
                        Products.Clear();
                        Products.AddRange(_allProducts);
                    }
                    return;
                }

                FilterProducts(SearchText);
            }
            catch (Exception e)
            {
                // Errors from loading or filtering are logged rather than passed to the command.
                _logHelper.WriteError($"SDKDownViewModel", e);
            }
        }

        private void FilterProducts(string searchText)
        {
            lock (lockObject)
            {
                // Case-insensitive substring match done by lower-casing both sides; for example,
                // "ab" matches "xABy". Category and platform filters use OrdinalIgnoreCase
                // instead.
                var filteredResults = _allProducts
                    .Where(r => r.product_name.ToLower().Contains(searchText.ToLower()))
                    .ToList();

                // 安全地更新UI集合
                Products.Clear();
                Products.AddRange(filteredResults);

                SearchModels.Clear();
                SearchModels.AddRange(filteredResults.Select(r => r.product_name));
            }
        }

        [RelayCommand]
        public async Task CategoryTextInput()
        {
            try
            {
                if (!_isDataInitialized)
                {
                    await InitializeDataAsync();
                }

                // Empty input puts back the full localized category list.
                if (string.IsNullOrEmpty(SearchCategoryText))
                {
                    lock (lockObject)
                    {
                        Categorys.Clear();
                        Categorys.AddRange(_allCategories);
                    }
                    return;
                }

                FilterCategories(SearchCategoryText);
            }
            catch (Exception e)
            {
                _logHelper.WriteError($"SDKDownViewModel", e);
            }
        }

        private void FilterCategories(string searchText)
        {
            lock (lockObject)
            {
                // Matches anywhere in the name, ignoring case by ordinal comparison. Filtering
                // affects only the shown list, not the current selection.
                var filteredResults = _allCategories
                    .Where(r => r.name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // 安全地更新UI集合
                Categorys.Clear();
                Categorys.AddRange(filteredResults);
            }
        }

        [RelayCommand]
        public async Task PlatformTextInput()
        {
            try
            {
                if (!_isDataInitialized)
                {
                    await InitializeDataAsync();
                }

                // Empty input restores all six platforms.
                if (string.IsNullOrEmpty(SearchPlatformText))
                {
                    lock (lockObject)
                    {
                        Platforms.Clear();
                        Platforms.AddRange(_allPlatforms);
                    }
                    return;
                }

                FilterPlatforms(SearchPlatformText);
            }
            catch (Exception e)
            {
                _logHelper.WriteError($"SDKDownViewModel", e);
            }
        }

        private void FilterPlatforms(string searchText)
        {
            lock (lockObject)
            {
                // Filters the fixed platform list by substring. The ids are unaffected, so a
                // selected platform keeps its id.
                var filteredResults = _allPlatforms
                    .Where(r => r.name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // 安全地更新UI集合
                Platforms.Clear();
                Platforms.AddRange(filteredResults);
            }
        }

        /// <summary>
        /// Set while a download is in progress, so a second DownSdk call is turned away with a tip
        /// instead of starting another transfer.
        /// </summary>
        private bool _isUpdating;
        public bool IsUpdating
        {
            get => _isUpdating;
            set => SetProperty(ref _isUpdating, value);
        }

        [RelayCommand]
        public async Task DownSdk()
        {
            // 1. 权限验证
            if (SignInPublic.userName == "")
            {
                // This test matches only an empty user name; a null name passes on to the
                // selection checks.
                _globalEvent.Exec_Signin();
                return;
            }

            // 2. 业务逻辑验证
            if (SelectedProduct == null)
            {
                // Each missing input shows a localized tip and stops, checked in order: product,
                // SDK type, platform, then description.
                _publicHelper.Tipsshow("Please_Select_Printer_Model".GetLanguage(_globalVariable));
                return;
            }
            
            if (SelectedCategory?.name == null)
            {
                _publicHelper.Tipsshow("Please_Select_SDK_Type".GetLanguage(_globalVariable));
                return;
            }
            
            if (SelectedPlatform?.id == null)
            {
                _publicHelper.Tipsshow("Please_Select_Platform_Application".GetLanguage(_globalVariable));
                return;
            }
            
            if (string.IsNullOrEmpty(Description))
            {
                _publicHelper.Tipsshow("Please_Enter_Scenario_Description".GetLanguage(_globalVariable));
                return;
            }
            
            // No URL means Search found no annex record, and the method returns without a tip.
            if (string.IsNullOrWhiteSpace(SDKUrl))
                return;

            // 3. 选择保存路径
            try
            {
                // Returns null when the picker is cancelled or the app has no desktop lifetime.
                var folder = await DoSaveFolderPickerAsync("Select Folder");
                if (folder == null)
                    return;

                string? selectedPath = null;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Every platform branch makes the same call. TryGetLocalPath gives null for a
                    // folder with no local file-system path.
                    selectedPath = folder.TryGetLocalPath();
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    selectedPath = folder.TryGetLocalPath();
                }
                else
                {
                    selectedPath = folder.TryGetLocalPath();
                }
                
                // The busy check comes after the picker, so a second request still opens the
                // dialog before being refused.
                if (IsUpdating)
                {
                    _publicHelper.Tipsshow("Downloading".GetLanguage(_globalVariable));
                    return;
                }
                // Every path after this point resets the flag, either after logging or in the
                // catch block.
                IsUpdating = true;

                // The file name comes from the URL path, with any query string left out; for
                // example, a path of /a/b/sdk.zip gives sdk.zip.
                string fileName = Path.GetFileName(new Uri(SDKUrl).LocalPath);
                string savePath = Path.Combine(selectedPath, fileName);

                // 4. 下载文件
                using HttpClient httpClient = new HttpClient();
                using HttpResponseMessage response = await httpClient.GetAsync(SDKUrl);
                // Throws for a non-success status. The catch below then shows the failure message
                // and clears the busy flag.
                response.EnsureSuccessStatusCode();

                // 5. 保存文件
                await using FileStream fileStream = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
                // FileMode.Create replaces any file of the same name in the chosen folder.
                await response.Content.CopyToAsync(fileStream);
                
                _publicHelper.Tipsshow("Download_Completed_Saved_To_Downloads".GetLanguage(_globalVariable));

                // 6. 记录下载日志
                await AddSdkDownloadLog(
                    SignInPublic.token,
                    SelectedProduct,
                    SelectedCategory?.name,
                    SelectedPlatform?.id.ToString(),
                    SignInPublic.userId,
                    SDKAnnexInfo?.name,
                    Description);
                IsUpdating = false;
            }
            catch (Exception ex)
            {
                // The exception message is appended to the localized failure text.
                _publicHelper.Tipsshow("Download_Failed".GetLanguage(_globalVariable) + ":" + ex.Message);
                IsUpdating = false;
            }
        }

        public static async Task<IStorageFolder?> DoSaveFolderPickerAsync(string title)
        {
            // Only a classic desktop lifetime has a main window whose storage provider can show
            // the dialog.
            var topLevel = Avalonia.Application.Current.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            FolderPickerOpenOptions folderPickerOpenOptions = new FolderPickerOpenOptions
            {
                Title = title,
                AllowMultiple = false
            };
            
            if (topLevel != null)
            {
                // AllowMultiple is false, so at most one folder is returned. An empty result from
                // a cancelled dialog becomes null.
                var folders = await topLevel.MainWindow.StorageProvider.OpenFolderPickerAsync(folderPickerOpenOptions);
                return folders.FirstOrDefault();
            }

            return null;
        }
    }
}
