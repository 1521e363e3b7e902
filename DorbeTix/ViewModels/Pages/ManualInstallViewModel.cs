/*
 * Backs a page that splits a catalogue of printer models into drivers already installed on this
 * machine and models still available to install. DriverInstallationInit rebuilds InstalledResult
 * by matching each local printer's driver name against the catalogue keys. Search then rebuilds
 * FindResult from the catalogue, leaving out anything matching InstalledResult, so it must run
 * after the installed list is current. The search box filters CmbModelList into SearchResultList,
 * and DownloadInstall picks a download route for an entry and then refreshes both lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;
using System.Collections.ObjectModel;
using System.Reflection.Metadata;
using System.Text.RegularExpressions;

namespace DorbeTix.ViewModels.Pages;

public partial class ManualInstallViewModel:ViewModelBase
{
    private readonly LogHelper _logHelper;
    private GlobalVariable _globalVariable;
    private readonly PublicHelper _publicHelper;
    private HttpDown _httpDown;
    /// <summary>
    /// Catalogue keyed by model name; each value carries English and Chinese descriptions, versions
    /// and URLs plus a silent-install URL, and every list on the page is built from it.
    /// </summary>
    private Dictionary<string, PostRequest.Data> _dicModelInfo;
    private string _searchResultSelected;
    private bool _isDropDownOpen;
    private string _inputText;

    public string SearchResultSelected
    {
        get => _searchResultSelected;
        set
        {
            // A null selection is ignored, so clearing the dropdown selection leaves InputText and
            // the open state as they are.
            if(value != null)
            {
                SetProperty(ref _searchResultSelected, value);
                InputText = value;
                IsDropDownOpen = false;
            }
        }
    }
    public bool IsDropDownOpen
    {
        get => this._isDropDownOpen;
        set => this.SetProperty<bool>(ref this._isDropDownOpen, value);
    }

    public string InputText
    {
        get => this._inputText;
        set => this.SetProperty<string>(ref this._inputText, value);
    }

    public ObservableCollection<string> CmbModelList { get; set; } = new ObservableCollection<string>();

    public ObservableCollection<string> SearchResultList { get; set; } = new ObservableCollection<string>();

    public ObservableCollection<InstallSingleViewModel> FindResult { get; set; } = new ObservableCollection<InstallSingleViewModel>();

    public ObservableCollection<InstalledSingleViewModel> InstalledResult { get; set; } = new ObservableCollection<InstalledSingleViewModel>();


    /// <summary>
    /// The installed list is built before Search(""), because Search reads InstalledResult to
    /// exclude installed models; with an empty filter every other catalogue model is listed.
    /// </summary>
    public ManualInstallViewModel(LogHelper logHelper,GlobalVariable globalVariable, Dictionary<string, PostRequest.Data> dicModelInfo, HttpDown httpDown, PublicHelper publicHelper)
    {
        _logHelper = logHelper;
        _globalVariable = globalVariable;
        _dicModelInfo = dicModelInfo;
        _httpDown = httpDown;
        _publicHelper = publicHelper;

        // Path.Combine with an empty first part just yields the relative "Logs/ManualInstall".
        _logHelper.Init(Path.Combine("", "Logs/ManualInstall"), "ManualInstallViewModel", ".log");

        DriverInstallationInit();

        Search("");
    }

    public override void InitBinding()
    {
        // Filled only while empty, so calling InitBinding again does not add duplicate model
        // names.
        if (CmbModelList.Count == 0)
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, PostRequest.Data> keyValuePair in _dicModelInfo)
            {
                list.Add(keyValuePair.Key);
            }
            CmbModelList.AddRange(list.ToArray());
        }
        // Each time the tab is shown the lists are read again from the host, as the constructor does.
        DriverInstallationInit();
        // Reuses the text currently in the search box, so the available list keeps the user's
        // filter after the refresh.
        Search(InputText);
    }

    [RelayCommand]
    public void SearchListLostFocus()
    {
        IsDropDownOpen = false;
    }

    /// <summary>
    /// 获取安装的驱动信息
    /// </summary>
    private void DriverInstallationInit()
    {
        try
        {
            #region 已安装
            // The list is cleared first, so an exception thrown partway through leaves only the
            // entries added before it.
            InstalledResult.Clear();
            //获取已安装列表
            List<PrinterManagementSingleViewModel> pmsvmModels = LocalPrinter.GetLocalPrinters();
            //去除驱动名称的HPRT-和iDPRT-
            // 1、获取已安装机型
            for (int i = 0; i < pmsvmModels.Count; i++)
            {
                //2、遍历服务器所有机型，并匹配
                foreach (var item in _dicModelInfo)
                {
                    string patters = @"\(.*?\)";
                    // An installed driver counts as a catalogue model when both names match after
                    // removing spaces, the "DALNERIX"/"iDPRT" prefixes and every parenthesised part;
                    // "(203dpi)" and "(300dpi)" become "2" and "3" first so resolution survives as
                    // a digit. Example: a driver named "DALNERIX N41 (203dpi)" reduces to "N412" and
                    // matches a catalogue key "N41 2". Only the driver side drops "-BTPrint", so
                    // the catalogue key must not carry it.
                    if (Regex.Replace(pmsvmModels[i].DriverName.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT","").Replace("-BTPrint","").Replace("(203dpi)", "2").Replace("(300dpi)", "3"), patters, string.Empty) == Regex.Replace(item.Key.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", ""), patters, string.Empty))
                    {
                        // Model keeps the driver's prefix but swaps the resolution suffix for its
                        // digit, so that stripping it again in Search gives the same value as
                        // stripping the catalogue key.
                        InstalledSingleViewModel installSingleViewModel = new InstalledSingleViewModel();
                        installSingleViewModel.Model = pmsvmModels[i].DriverName.Replace("(203dpi)", "2").Replace("(300dpi)", "3");
                        installSingleViewModel.DriverName = pmsvmModels[i].DriverName;
                        // Any language other than "en-US" takes the Chinese description, version
                        // and URL, so DownloadInstall has a URL in every language.
                        switch (_globalVariable.LanguageTypeDefault.Name)
                        {
                            case "en-US":
                                installSingleViewModel.SN = item.Value.en_desc;
                                installSingleViewModel.Version = item.Value.en_version;
                                installSingleViewModel.Url = item.Value.en_annex_url;
                                break;
                            case "zh-CN":
                            default:
                                installSingleViewModel.SN = item.Value.cn_desc;
                                installSingleViewModel.Version = item.Value.cn_version;
                                installSingleViewModel.Url = item.Value.cn_annex_url;
                                break;
                        }
                        //驱动包
                        installSingleViewModel.SilentUrl = item.Value.silent_annex_url;
                        InstalledResult.Add(installSingleViewModel);
                        // Only the first matching catalogue entry is used for each installed
                        // driver, so one driver adds at most one row.
                        break;
                    }
                }
            }
            #endregion
        }
        catch (Exception ex)
        {
            // Failures are only logged, with the message and a timestamp; the page keeps whatever
            // list was built.
            _logHelper.WriteDebug("ManualInstallViewModel", "DriverInstallationInit " + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    [RelayCommand]
    public void DropDownOpened()
    {
        // With no text typed, the full model list is shown; otherwise the last filtered results
        // from TextInput stay in place.
        if (string.IsNullOrWhiteSpace(InputText))
        {
            SearchResultList.Clear();
            SearchResultList.AddRange(CmbModelList);
        }
        // Toggles, so the same command both opens and closes the dropdown.
        IsDropDownOpen = !IsDropDownOpen;
    }

    [RelayCommand]
    public void TextInput()
    {
        SearchResultList.Clear();
        // The match is case-insensitive, and a null InputText becomes "", which matches every
        // model.
        SearchResultList.AddRange(CmbModelList.Where(r => r.ToLower().Contains(InputText?.ToLower() ?? "")).ToList());
        IsDropDownOpen = true;
    }

    [RelayCommand]
    public void Search(string inputText)
    {
        try
        {
            #region  未安装
            FindResult.Clear();
            //已安装
            HashSet<string> installedModels = InstalledResult.Select(x => Regex.Replace(x.Model.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", "").Replace("-BTPrint", ""), @"\(.*?\)", string.Empty)).ToHashSet();
            _dicModelInfo.Where(r => r.Key.Contains(inputText ?? "") && !installedModels.Contains(Regex.Replace(r.Key.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", "").Replace("-BTPrint", ""), @"\(.*?\)", string.Empty))).ToList().ForEach(r =>
            {
                InstallSingleViewModel installSingleViewModel = new InstallSingleViewModel();
                installSingleViewModel.Model = r.Key;
                switch (_globalVariable.LanguageTypeDefault.Name)
                {
                    case "en-US":
                        installSingleViewModel.SN = r.Value.en_desc;
                        installSingleViewModel.Version = r.Value.en_version;
                        installSingleViewModel.Url = r.Value.en_annex_url;
                        break;
                    case "zh-CN":
                    default:
                        installSingleViewModel.SN = r.Value.cn_desc;
                        installSingleViewModel.Version = r.Value.cn_version;
                        installSingleViewModel.Url = r.Value.cn_annex_url;
                        break;
                }
                installSingleViewModel.SilentUrl = r.Value.silent_annex_url;
                FindResult.Add(installSingleViewModel);
            });
            #endregion
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug("ManualInstallViewModel", "Search发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    [RelayCommand]
    private async Task DownloadInstall(InstallSingleViewModel pmd)
    {
        try
        {
            _logHelper.WriteDebug("ManualInstallViewModel", "驱动安装 型号:" + pmd.Model + " 版本:" + pmd.Version + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            //静默指令下载
            if (pmd.SilentUrl != null && pmd.SilentUrl != "" && pmd.SilentUrl.Substring(pmd.SilentUrl.Length - 3, 3) == "zip")
            {
                // A non-empty COM value sends the package through the Bluetooth download;
                // otherwise the silent download runs, and the "UnpluggingUSB" tip is shown only
                // when it returns true.
                if (pmd.COM != "" && pmd.COM != null)
                {
                    // A property cannot be passed by ref, so Model is copied to a local and
                    // written back after the call, which may change it.
                    string model = pmd.Model;
                    _httpDown.HttpDownloadBluetooth(pmd.SilentUrl,pmd.COM,ref model);
                    pmd.Model = model;
                }
                else
                {
                    if (_httpDown.HttpDownloadSilent(pmd.SilentUrl, pmd.Model))
                    {
                        _publicHelper.Tipsshow(StringEx.GetLanguage("UnpluggingUSB", _globalVariable));
                    }
                }
            }
            else
            {
                // Any Url not ending in "zip", including a null one, takes the HttpDownloadExe
                // branch.
                if (pmd.Url?.EndsWith("zip") == true)
                {
                    await _httpDown.HttpDownload(pmd.Url);
                }
                else
                {
                    await _httpDown.HttpDownloadExe(pmd.Url);
                }
            }
            // The installed driver moves to the installed list.
            DriverInstallationInit();
            // Runs after the installed list is rebuilt, so a model that now matches an installed
            // driver drops out of FindResult.
            Search(InputText);
        }
        catch (Exception ex)
        {
            // Exceptions from any download route end up here and are logged; the lists are not
            // refreshed in that case.
            _logHelper.WriteDebug("ManualInstallViewModel", "DownloadInstall发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

}
