/*
 * Shows an update prompt whose version, message and download address are read once from the app
 * configuration when the view model is built. Confirm starts the update via
 * HttpDown.HttpDownloadUpdate on that address. On success it disposes the USB watcher and then
 * kills the running app processes, including the current one. On failure it shows a localized tip.
 * Either path, like Cancel, can end by switching the view to AutoInstallViewModel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;

namespace DorbeTix.ViewModels.Forms;

public partial class VersionUpdatePromptViewModel : ViewModelBase
{
    private readonly IGlobalEvent _globalEvent;
    private PostRequest _postRequest;
    private readonly PublicHelper _publicHelper;
    private readonly GlobalVariable _globalVariable;
    private readonly UsbDeviceWatcher _usbDeviceWatcher;
    private readonly LogHelper _logHelper;

    private string _version;
    public string version
    {
        get => _version;
        set => SetProperty(ref _version, value, nameof(version));
    }

    private string _Msg;
    public string Msg
    {
        get => _Msg;
        set => SetProperty(ref _Msg, value, nameof(Msg));
    }

    private bool _isSearching;
    public bool IsSearching
    {
        get => _isSearching;
        set => SetProperty(ref _isSearching, value, nameof(IsSearching));
    }

    public VersionUpdatePromptViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable,LogHelper logHelper, HttpDown httpDown, PublicHelper publicHelper, PostRequest postRequest, UsbDeviceWatcher usbDeviceWatcher)
    {
        _globalEvent = globalEvent;
        _postRequest = postRequest;
        _publicHelper = publicHelper;
        _globalVariable = globalVariable;
        _usbDeviceWatcher = usbDeviceWatcher;
        _logHelper = logHelper;
        // These values are copied once here, so later changes to GlobalData.AppConfig do not reach
        // the prompt.
        version = GlobalData.AppConfig.Versionserver;
        Msg = GlobalData.AppConfig.Msgserver;
        Url = GlobalData.AppConfig.urlserver;
    }

    /// <summary>
    /// Set only in the constructor and consumed by Confirm.
    /// </summary>
    private string Url;

    [RelayCommand]
    public async Task Confirm()
    {
        // The call is not awaited, so the command completes at once while the download continues,
        // and exceptions are handled inside AutomaticDetection.
        AutomaticDetection(Url);
    }

    [RelayCommand]
    public async Task Cancel()
    {
        // Leaves without downloading anything.
        await _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
    }

    /// <summary>
    /// 请求文件链接
    /// </summary>
    /// <param name="url"></param>
    private async void AutomaticDetection(string url)
    {
        try
        {
            IsSearching = true;
            // HttpDownloadUpdate is called synchronously, so this delay gives the view a chance to
            // show IsSearching before the thread blocks.
            await Task.Delay(100);
            if (HttpDown.HttpDownloadUpdate(url))
            {
                await Task.Delay(1);
                try
                {
                    // Disposed before the kill loop, because killing the current process ends
                    // execution and nothing after it runs.
                    _usbDeviceWatcher.Dispose();
                    // Closes running copies under both the localized and the English process name,
                    // and this process last, whatever its name.
                    var localizedProcesses = Process.GetProcessesByName("汉印管家");
                    var englishProcesses = Process.GetProcessesByName("DorbeTix");
                    var processes = localizedProcesses.Concat(englishProcesses).Append(Process.GetCurrentProcess()).ToArray();
                    foreach (var process in processes)
                    {
                        // A copy that has exited or refuses is logged and passed over, so the
                        // remaining ones are still closed.
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception ex)
                        {
                            _logHelper.WriteError(nameof(MainViewModel), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logHelper.WriteError(nameof(MainViewModel), ex);
                }
            }
            else
            {
                // This is cleared here before the tip is shown, and cleared again below before the
                // view switch.
                IsSearching = false;
                _publicHelper.Tipsshow("VersionUpdatePrompt".GetLanguage(_globalVariable));
            }
        }
        catch 
        {
        }
        // This is reached after a failed download, or when an exception is caught. After a
        // successful download the current process has normally been killed before this line.
        IsSearching = false;
        await _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
    }
}
