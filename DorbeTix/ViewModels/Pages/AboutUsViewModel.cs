/*
 * Backs the About page: it shows the app version, lets the user pick a UI language and checks for
 * a new version. Picking a language loads it through the localizer and saves it in the app config.
 * The main view model then rebuilds its tabs and the third bottom tab is reselected. The update
 * check asks the server for version data and checks it. When a download is arranged, it releases
 * the device watcher and kills this app's processes, the current one last.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.Localizer;
using DorbeTix.Logs;
using DorbeTix.Model;
using DorbeTix.ViewModels.Controls;
using DorbeTix.Views;
using Microsoft.Extensions.DependencyInjection;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Pages
{
    public partial class AboutUsViewModel:ViewModelBase
    {
        private HttpDown _httpDown;
        private PostRequest _postRequest;

        private readonly GlobalVariable _globalVariable;
        private readonly Localizer _localizer;
        private readonly LogHelper _logHelper;
        private readonly PublicHelper _publicHelper;
        private readonly UsbDeviceWatcher _usbDeviceWatcher;

        private LanguageType _languageType;
        private bool _isSearching;


        /// <summary>
        /// Read from the saved app config on each get, so it raises no change notification of its
        /// own.
        /// </summary>
        public string Version => GlobalData.AppConfig.Version;

        /// <summary>
        /// Setting it to a non-null value reloads the UI language through the handler wired in the
        /// constructor.
        /// </summary>
        public LanguageType LanguageType
        {
            get { return _languageType; }
            set { SetProperty(ref _languageType, value); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetProperty(ref _isSearching, value); }
        }

        public ObservableCollection<LanguageType> LanguageTypes { get; } = new ObservableCollection<LanguageType>();

        public AboutUsViewModel(GlobalVariable globalVariable, Localizer localizer, HttpDown httpDown, PostRequest postRequest, LogHelper logHelper, PublicHelper publicHelper, UsbDeviceWatcher usbDeviceWatcher)
        {
            _globalVariable = globalVariable;
            _localizer = localizer;
            _httpDown = httpDown;
            _postRequest = postRequest;
            _logHelper = logHelper;
            _publicHelper = publicHelper;
            _usbDeviceWatcher = usbDeviceWatcher;

            LoadLanguageType();
            // Subscribed after LoadLanguageType, so setting the saved default during construction
            // neither reloads the language nor rebuilds the main tabs; only later picks do.
            // DoGetLanguage is not awaited here.
            this.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(LanguageType) && LanguageType != null)
                {
                    DoGetLanguage(LanguageType);
                }
            };
        }

        public void LoadLanguageType()
        {
            // With no configured languages the list stays empty and LanguageType stays null.
            if (_globalVariable.LanguageTypePropertys != null && _globalVariable.LanguageTypePropertys.Count > 0)
            {
                LanguageTypes.AddRange(_globalVariable.LanguageTypePropertys);
                LanguageType = _globalVariable.LanguageTypeDefault;
            }
        }

        /// <summary>
        /// The language is loaded and saved before InitTabItem, so the tabs rebuilt after it read
        /// the new strings. MainViewModel is taken from the app host at call time, and its
        /// BottomTabItems must hold at least three entries after the rebuild.
        /// </summary>
        public async Task DoGetLanguage(LanguageType languageType)
        {
            if (languageType == null) return;
            _localizer.LoadLanguage(languageType.Name);
            GlobalData.AppConfig.Language = languageType.Name;//存储配置选择的语言
            GlobalData.Save();
            var mwvm = App.Host.Services.GetRequiredService<MainViewModel>();
            await mwvm.InitTabItem();
            mwvm.CurrentContent = mwvm.BottomTabItems[2].Content;
            mwvm.BottomTabItems[2].IsSelected = true;//选项卡定位到关于
        }

        /// <summary>
        /// 打开Url
        /// </summary>
        [RelayCommand]
        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute hands the URL to the system, so its default handler opens it; a
                // failure is only logged.
                Process.Start(new ProcessStartInfo() { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                _logHelper.WriteError("AboutUsViewModel", ex);
            }
        }

        /// <summary>
        /// 版本更新
        /// </summary>
        [RelayCommand]
        public async Task VersionUpdate()
        {
            try
            {
                // The busy flag is cleared on each path that shows a tip or fails; on the path
                // that kills the process it stays set.
                IsSearching = true;
                // Yields to the UI thread before the synchronous RenewI call.
                await Task.Delay(100);
                // All three must hold: the request succeeds, CheckUpdate accepts the returned data
                // and the returned flag is set. Otherwise the no-update tip is shown.
                if (_postRequest.RenewI(out string outData, out string downDataUrl, out _, out bool bl) && Update.CheckUpdate(outData, out _) && bl)
                {
                    if (HttpDown.HttpDownloadUpdate(downDataUrl))//程序结束后下载
                    {
                        await Task.Delay(1);
                        try
                        {
                            _usbDeviceWatcher.Dispose();//监听事件释放
                            // Concat and Append keep their order, so the processes matched by the
                            // two names come first and the current process is the final entry.
                            var list = Process.GetProcessesByName("汉印管家").Concat(Process.GetProcessesByName("DorbeTix")).Append(Process.GetCurrentProcess());
                            // ToArray evaluates the lazy query once, before any process is killed.
                            foreach (Process process in list.ToArray())
                            {
                                // A copy that has exited or refuses is logged and passed over, so the
                                // remaining ones, this process last, are still closed.
                                try
                                {
                                    process.Kill();
                                }
                                catch (Exception ex)
                                {
                                    _logHelper.WriteError("MainViewModel", ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches failures from the watcher release and the process lookup.
                            _logHelper.WriteError("MainViewModel", ex);
                        }
                    }
                    else//不用下载新版软件
                    {
                        IsSearching = false;
                        // Shown when a newer version was found but HttpDownloadUpdate returned
                        // false.
                        _publicHelper.Tipsshow(StringEx.GetLanguage("VersionUpdatePrompt", _globalVariable));
                    }
                }
                else
                {
                    IsSearching = false;
                    _publicHelper.Tipsshow(StringEx.GetLanguage("VersionTip", _globalVariable));
                }

            }
            catch (Exception ew)
            {
                // An exception from the request or the check clears the busy flag and is logged,
                // with no tip shown.
                IsSearching = false;
                _logHelper.WriteError("AboutUsViewModel", ew);
            }
        }
    }
}
