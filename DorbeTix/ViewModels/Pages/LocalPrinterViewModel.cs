/*
 * Builds the local printer page's list of rows and runs driver install, update, uninstall and
 * helper actions for those rows. Rows come from two sources: the installed Windows printers, and
 * the USB printers reported by GetUsbDescList. Both are matched against model dictionaries loaded
 * from the app config. DriverInstallationInit is the one rebuild step, and most actions (USB
 * insert and remove, installs, uninstalls, global events) end by calling it. It shares the static
 * _asyncLock with AutomaticInstall, so rebuilds and hot-plug installs run one at a time. Slow
 * installs run on started Task objects. List clears and adds on the rebuild and hot-plug paths go
 * through the Avalonia UI dispatcher.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Nito.AsyncEx;
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using static DorbeTix.Helpers.DALNERIXPrinter;
using static DorbeTix.Helpers.PostRequest;

namespace DorbeTix.ViewModels.Pages;

public partial class LocalPrinterViewModel : ViewModelBase
{
    /// <summary>
    /// Model dictionary from the app config, keyed by model text. One key may hold several model
    /// names joined by '、'; SearchLocalPrinter and AutomaticInstallation split keys on that
    /// character. Search and SearchLocalPrinter read this dictionary directly rather than the
    /// merged one.
    /// </summary>
    private Dictionary<string, Data> _dicModelInfo;
    /// <summary>
    /// Second model dictionary from the app config. Search lists its keys under a fixed system
    /// name, not the system_name stored in each entry.
    /// </summary>
    private Dictionary<string, Data> _dicModelInfoSeagull;
    /// <summary>
    /// Union of the two dictionaries, built once in the constructor into a new dictionary. Entries
    /// added to the config dictionaries afterwards are not seen here. Matching in
    /// GetNewlyConnectedPrinter, AutomaticInstallation and DriverInstallationInit reads this one.
    /// </summary>
    private Dictionary<string, Data> _dicModelInfoAll;
    private readonly LogHelper _logHelper;
    private readonly GlobalVariable _globalVariable;
    private readonly IGlobalEvent _globalEvent;
    private readonly HttpDown _httpDown;
    private readonly PrinterHelper _printerHelper;
    private readonly PublicHelper _publicHelper;
    private readonly UsbDeviceWatcher _usbDeviceWatcher;
    private bool _isMoreOptionsPopupOpen;
    public bool IsMoreOptionsPopupOpen
    {
        get => _isMoreOptionsPopupOpen;
        set => SetProperty(ref _isMoreOptionsPopupOpen, value);
    }

    public string InputText
    {
        get => _inputText;
        set => SetProperty(ref _inputText, value);
    }


    public bool IsSearch
    {
        get => _isSearch;
        set => SetProperty(ref _isSearch, value);
    }

    public string Model
    {
        get => _model;
        set => SetProperty(ref _model, value);
    }

    /// <summary>
    /// Cleared while UnloadDriver runs and set back in its finally block, so the binding can keep a
    /// second uninstall from starting meanwhile.
    /// </summary>
    public bool CanUnloadDriver
    {
        get => _canUnloadDriver;
        set => SetProperty(ref _canUnloadDriver, value);
    }


    //打印机列表同步锁
    private readonly object _printerManagementLock = new object();

    /// <summary>
    /// Results of the last Search, one row per matching dictionary key. DownloadInstall looks its
    /// argument up here and updates that row's InstallStatus.
    /// </summary>
    public ObservableCollection<InstallSingleViewModel> FindResult { get; set; } = [];

    private string _inputText;
    private bool _isSearch;
    private string _model;
    private bool _canUnloadDriver = true;
    /// <summary>
    /// Rows shown on the page. DriverInstallationInit clears and rebuilds the whole list, so status
    /// changes made by other methods last only until the next rebuild.
    /// </summary>
    public ObservableCollection<PrinterManagementSingleViewModel> PrinterManagements { get; set; } = [];

    //一键安装命令执行标志
    bool IsInstalling;
    /// <summary>
    /// Replaced with a fresh source before each confirmation prompt in UnloadDriver, because a
    /// completed TaskCompletionSource cannot be set again.
    /// </summary>
    private TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
    /// <summary>
    /// Kept in a field so that UnloadDriver can unbind the same delegate instance it bound.
    /// </summary>
    Func<bool, Task> unloadAction;



    /// <summary>
    /// Takes its helpers from dependency injection, then wires the page to global events and USB
    /// hot-plug events. No list is built here; InitBinding starts the first rebuild.
    /// </summary>
    public LocalPrinterViewModel(LogHelper logHelper, GlobalVariable globalVariable, IGlobalEvent globalEvent,
        HttpDown httpDown, PrinterHelper printerHelper, PublicHelper publicHelper,
        UsbDeviceWatcher usbDeviceWatcher)
    {
        _logHelper = logHelper;
        _globalVariable = globalVariable;
        _globalEvent = globalEvent;
        _httpDown = httpDown;
        _printerHelper = printerHelper;
        _publicHelper = publicHelper;
        _usbDeviceWatcher = usbDeviceWatcher;

        _dicModelInfo = GlobalData.AppConfig.DicModelInfo;
        _dicModelInfoSeagull = GlobalData.AppConfig.DicModelInfoSeagull;
        // Must follow the two assignments above, since MergeDictionaries reads both fields.
        _dicModelInfoAll = MergeDictionaries();

        // The second argument binds; UnloadDriver passes false to the same kind of Bind_ call to
        // unbind. Opening the search drop-down toggles the search box, the one-click event starts
        // OneClickInstall, and a finished local-printer add rebuilds the list.
        _globalEvent.Bind_DropDownOpenedCalk(SearchOpen, true);
        _globalEvent.Bind_OneInstallCalk(OneClickInstall, true);
        _globalEvent.Bind_AddLocalPrinterCompleteCheckCalk(DriverInstallationInit, true);

        // Path.Combine with an empty first part returns the second part unchanged, so logs go
        // under the relative folder Logs/LocalPrinter.
        _logHelper.Init(Path.Combine("", "Logs/LocalPrinter"), "LocalPrinterViewModel", ".log");
        _usbDeviceWatcher.UsbDeviceInserted += DeviceInsertedEvent;
        _usbDeviceWatcher.UsbDeviceRemoved += DeviceRemovedEvent;
    }

    /// <summary>
    /// Copies the second dictionary first and then writes every entry of _dicModelInfo over it, so
    /// on a shared key _dicModelInfo wins. For example, key K in both gives K with the
    /// _dicModelInfo value. When both are null, the result is an empty dictionary, not null.
    /// </summary>
    private Dictionary<string, Data> MergeDictionaries()
    {
        var mergedDictionary = new Dictionary<string, Data>();

        // 先添加海鸡的数据
        if (_dicModelInfoSeagull != null)
        {
            mergedDictionary = _dicModelInfoSeagull.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        // 再添加hprt的数据, 重复的情况下覆盖
        if (_dicModelInfo != null)
        {
            foreach (var kvp in _dicModelInfo)
            {
                mergedDictionary[kvp.Key] = kvp.Value;
            }
        }

        return mergedDictionary;
    }


    /// <summary>
    /// Static, so one lock is shared by every instance of this view model. Nito's AsyncLock is not
    /// reentrant: code holding it must not await a method that takes it again, or it waits forever.
    /// </summary>
    private static readonly AsyncLock _asyncLock = new AsyncLock();


    /// <summary>
    /// 外部接入设备插入
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async Task DeviceInsertedEvent(object sender, UsbDeviceEventArgs e)
    {
        // The handler returns as soon as the install task has started, so the USB watcher is not
        // held up while drivers download. The catch only covers starting the task;
        // AutomaticInstall catches and logs its own errors.
        try
        {
            await Task.Delay(1);


            var task = new Task(async () =>
            {
                await AutomaticInstall(e);
                return;
            });

            task.Start();
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "DeviceInsertedEvent发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }


    /// <summary>
    /// 外部设备接出
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async Task DeviceRemovedEvent(object sender, UsbDeviceEventArgs e)
    {
        // A removal does not look for the removed device in the list. The full rebuild below drops
        // or relinks rows from a fresh scan.
        Console.WriteLine(e.Sn + ", 设备ID: " + e.DeviceId);
        _logHelper.WriteInfo(nameof(LocalPrinterViewModel), DateTime.Now.ToString("HH:mm:ss") + "\r\n拔出刷新");
        await DriverInstallationInit();
    }


    /// <summary>
    /// 获取PC所有USB控制器的显示名称
    /// </summary>
    /// <returns></returns>
    public async Task<List<UsbControllerInfo>> GetUsbControllers()
    {
        // Queries WMI's Win32_USBController class and runs the blocking Get on the thread pool.
        // Each controller is logged as found. Name falls back to "Unknown", while the other
        // properties may stay null. On any error the list gathered so far is returned after
        // logging.
        var controllers = new List<UsbControllerInfo>();

        try
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBController"))
            {
                foreach (ManagementObject obj in await Task.Run(searcher.Get))
                {
                    var controllerInfo = new UsbControllerInfo
                    {
                        Name = obj["Name"]?.ToString() ?? "Unknown",
                        DeviceID = obj["DeviceID"]?.ToString(),
                        Manufacturer = obj["Manufacturer"]?.ToString(),
                        Status = obj["Status"]?.ToString()
                    };

                    controllers.Add(controllerInfo);
                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "发现USB控制器: " + controllerInfo.Name);
                }
            }
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(LocalPrinterViewModel), ex);
        }

        return controllers;
    }

    /// <summary>
    /// 获取所有正在使用的usb设备
    /// </summary>
    /// <returns></returns>
    public async Task<List<UsbDeviceInfo>> GetAllUsbDevices()
    {
        // Parses the device list that GetUsbDescList writes into a byte buffer. On any error it
        // logs and returns the devices parsed before the failure, so the result can be partial or
        // empty but is never null.
        var devices = new List<UsbDeviceInfo>();
        try
        {
            await Task.Delay(1);

            // Fixed 2000-byte buffer; text that GetUsbDescList does not write stays as zero bytes
            // and decodes to '\0' characters.
            var date = new byte[2000];
            GetUsbDescList(date, date.Length); //获取HPRT打印机列表

            string[] sArray = Encoding.UTF8.GetString(date).Split('|'); //以“|”分割规定

            string[] dArray = sArray.ToArray();

            // Entries end in '|', and the piece after the last '|' is never parsed, because it
            // holds the unused tail of the buffer. For example, "A,1,u1|B,2,u2|" followed by zeros
            // splits into three pieces, and only A and B are read. A single piece means no device.
            if (dArray.Length > 1)
            {
                for (int i = 0; i < dArray.Length - 1; i++)
                {
                    //根据需求获取需要的描述信息
                    var PrintName = dArray[i].Split(',').ToArray()[0];
                    var sn = dArray[i].Split(',').ToArray()[1];
                    var usb = dArray[i].Split(',').ToArray()[2];

                    devices.Add(new UsbDeviceInfo
                    {
                        Name = PrintName,
                        SN = sn,
                        USB = usb.ToUpper()
                    });
                }
            }
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(LocalPrinterViewModel), ex);
        }
        return devices;
    }

    /// <summary>
    /// 获取新连接打印机的驱动信息
    /// </summary>
    /// <returns></returns>
    private async Task<PrinterManagementSingleViewModel> GetNewlyConnectedPrinter(string printer)
    {
        // Returns a new row holding the description, version and URLs of the first entry in
        // _dicModelInfoAll whose normalised key equals the normalised driver name. It returns null
        // when nothing matches or on error. SystemName and COM are left unset on the returned row.
        try
        {
            await Task.Delay(1);

            foreach (var item in _dicModelInfoAll)
            {
                // Recomputed on every pass, so the hyphen removal below applies only to the key
                // being tested.
                string driverMatch = PublicHelper.DriverMatch(printer);
                string modelMatch = PublicHelper.ModelMatch(item.Key);
                // Special case for names containing "5100": the hyphens are dropped when that lets
                // the key's normal form appear inside. For example, with made-up values, "X-5100"
                // against key form "X5100" becomes "X5100" and then equals it. Containment only
                // gates the change; the equality test below still decides the match.
                if (driverMatch.Contains("5100") && driverMatch.Replace("-", "").Contains(modelMatch))
                {
                    driverMatch = driverMatch.Replace("-", "");
                }

                if (driverMatch == modelMatch)
                {
                    var printerInfo = new PrinterManagementSingleViewModel
                    {
                        Model = printer,
                    };

                    // Any culture other than en-US falls to the Chinese texts, as in the other
                    // switches of this page.
                    switch (_globalVariable.LanguageTypeDefault.Name)
                    {
                        case "en-US":
                            printerInfo.Description = item.Value.en_desc;
                            printerInfo.Version = item.Value.en_version;
                            printerInfo.Url = item.Value.en_annex_url;
                            break;
                        case "zh-CN":
                        default:
                            printerInfo.Description = item.Value.cn_desc;
                            printerInfo.Version = item.Value.cn_version;
                            printerInfo.Url = item.Value.cn_annex_url;
                            break;
                    }

                    printerInfo.SilentUrl = item.Value.silent_annex_url;
                    return printerInfo;
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(LocalPrinterViewModel), ex);
            return null;
        }
    }

    /// <summary>
    /// The rebuild is started but not awaited, so IsSearch is reset before the list is filled.
    /// </summary>
    public override void InitBinding()
    {
        DriverInstallationInit();
        IsSearch = false;
    }

    /// <summary>
    /// 搜索本地打印机
    /// </summary>
    [RelayCommand]
    public async void SearchLocalPrinter()
    {
        // Reads the same GetUsbDescList buffer as GetAllUsbDevices and appends an Installing row
        // for every _dicModelInfo key that names the device. If a device name appears under two
        // keys, it gets two rows. Chinese version and URL are used whatever the language. The list
        // is not cleared first.
        await Task.Delay(1);
        var date = new byte[2000];
        GetUsbDescList(date, date.Length); //获取HPRT打印机列表

        string[] sArray = Encoding.UTF8.GetString(date).Split('|'); //以“|”分割规定

        string[] dArray = sArray.ToArray();

        for (int i = 0; i < dArray.Length - 1; i++)
        {
            //根据需求获取需要的描述信息
            var PrintName = dArray[i].Split(',').ToArray()[0];
            var sn = dArray[i].Split(',').ToArray()[1];
            var usb = dArray[i].Split(',').ToArray()[2];


            foreach (var item in _dicModelInfo)
            {
                // Each '、'-separated name in the key is compared with the device name, with all
                // spaces removed on both sides. For example, key "A 1、B 2" matches device "B2".
                if (item.Key.Split('、').Any(folder => folder.Replace(" ", "") == PrintName.Replace(" ", "")))
                {
                    PrinterManagementSingleViewModel printerInfo = new PrinterManagementSingleViewModel();

                    printerInfo.ConnectType = 0;
                    printerInfo.Model = PrintName;
                    printerInfo.State = "";
                    printerInfo.Version = item.Value.cn_version;

                    printerInfo.SN = sn;

                    printerInfo.Url = item.Value.cn_annex_url;
                    printerInfo.SilentUrl = item.Value.silent_annex_url;

                    printerInfo.InstallStatus = InstallStatusEnum.Installing;
                    printerInfo.SystemName = item.Value.system_name;

                    // Takes the list lock like the other locked adds; this lock is separate from
                    // _asyncLock, which guards rebuilds.
                    lock (_printerManagementLock)
                    {
                        PrinterManagements.Add(printerInfo);
                    }
                }
            }
        }
    }

    //一件安装
    public async Task OneClickInstall()
    {
        // IsInstalling is set inside AutomaticInstallation, not here. A second call made before
        // the started task sets it will therefore also start.
        if (IsInstalling)
        {
            _publicHelper.Tipsshow("Installing_Please_Wait".GetLanguage(_globalVariable));
            return;
        }

        await Task.Delay(1);
        // Creates a Test folder under the app base directory. CreateDirectory does nothing if the
        // folder already exists.
        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Test");

        // Starts the one-click install on a thread-pool task and returns without waiting for it.
        var task = new Task(async () =>
        {
            await AutomaticInstallation();
            return;
        });

        task.Start();
    }

    /// <summary>
    /// Installs the driver for one hot-plugged printer, while holding _asyncLock, unless a driver
    /// for its model is already installed. It then rebuilds the list. Errors anywhere are logged
    /// and end the method.
    /// </summary>
    private async Task AutomaticInstall(UsbDeviceEventArgs e)
    {
        try
        {
            using (await _asyncLock.LockAsync())
            {
                _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                    "检测到打印机: " + e.DeviceId + " SN: " + e.Sn);
                // The event's DeviceId is used as the printer name for dictionary matching, and
                // e.Sn becomes the row's SN.
                var printerInfo = await GetNewlyConnectedPrinter(e.DeviceId);

                if (printerInfo != null)
                {
                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "检测到打印机: " + printerInfo.Model);

                    await GetAllUsbDevices();
                    // An installed Windows printer whose driver normalises to the same text as the
                    // matched model counts as already loaded. In that case nothing is installed
                    // and the state is only logged.
                    var findAlreadyLoad = LocalPrinter.GetLocalPrinters().FirstOrDefault(p =>
                        PublicHelper.DriverMatch(p.DriverName) ==
                        PublicHelper.ModelMatch(printerInfo.Model));
                    if (findAlreadyLoad == null)
                    {
                        var singleViewModel = new PrinterManagementSingleViewModel
                        {
                            InstallStatus = InstallStatusEnum.Installing,
                            ConnectType = 0,
                            SN = e.Sn,
                            Model = printerInfo.Model,
                            State = "",
                            Version = printerInfo.Version,
                            Url = printerInfo.Url,
                            SilentUrl = printerInfo.SilentUrl,
                            SystemName = printerInfo.SystemName, //系统区分
                        };
                        // The row is added through the UI dispatcher: this runs on a background
                        // task, and the list may be on screen.
                        await Dispatcher.UIThread.InvokeAsync(() => PrinterManagements.Add(singleViewModel));
                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "驱动一键安装 " + printerInfo.Model);
                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "驱动一键安装 " + printerInfo?.Version);
                        bool result;
                        // Chooses the installer. A SilentUrl ending in "zip" takes the silent
                        // route: the Bluetooth routine when a COM port is set (it may rename the
                        // model through ref), else the silent zip install. Otherwise a Url ending
                        // in "zip" is downloaded as a zip, and anything else is treated as an exe.
                        // The unplug tip shows only after a successful silent install.
                        if (printerInfo?.SilentUrl != null && printerInfo?.SilentUrl != "" &&
                            printerInfo?.SilentUrl.Substring(printerInfo.SilentUrl.Length - 3, 3) == "zip")
                        {
                            if (printerInfo?.COM != "" && printerInfo?.COM != null)
                            {
                                var modelName = printerInfo.Model;
                                result = _httpDown.HttpDownloadBluetooth(printerInfo.SilentUrl, printerInfo.COM,
                                    ref modelName);
                                printerInfo.Model = modelName;
                            }
                            else
                            {
                                result = _httpDown.HttpDownloadSilent(printerInfo?.SilentUrl, printerInfo.Model);
                            }

                            if (result)
                            {
                                _publicHelper.Tipsshow("UnpluggingUSB".GetLanguage(_globalVariable));
                            }
                        }
                        else if (printerInfo?.Url?.EndsWith("zip") == true)
                        {
                            result = await _httpDown.HttpDownload(printerInfo.Url);
                        }
                        else
                        {
                            result = await _httpDown.HttpDownloadExe(printerInfo?.Url);
                        }

                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                            $"安装结果:{result}" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                            $"驱动已存在: {JsonConvert.SerializeObject(PrinterManagements, Formatting.Indented)}  {JsonConvert.SerializeObject(printerInfo, Formatting.Indented)}   {JsonConvert.SerializeObject(findAlreadyLoad, Formatting.Indented)}");
                    }
                }
            }

            // Called after the using block has released _asyncLock, because DriverInstallationInit
            // takes the same non-reentrant lock. It also runs when no model matched, so every
            // insert refreshes the list.
            await DriverInstallationInit();
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(LocalPrinterViewModel), ex);
        }
    }

    //一键安装自动化流程
    private async Task AutomaticInstallation()
    {
        try
        {
            // Set on the background task, so only calls to OneClickInstall made after this line
            // see the guard.
            IsInstalling = true;

            var date = new byte[2000];
            GetUsbDescList(date, date.Length); //获取HPRT打印机列表

            string print = Encoding.UTF8.GetString(date);
            string[] sArray = print.Split('|'); //以“|”分割规定

            string[] dArray = sArray.ToArray();

            // One piece or fewer means GetUsbDescList reported no device entry, so a tip is shown
            // and the flag is cleared before returning.
            if (dArray.Length <= 1)
            {
                _publicHelper.Tipsshow("ErrorMsg2".GetLanguage(_globalVariable));
                IsInstalling = false;
                return;
            }


            for (int i = 0; i < dArray.Length - 1; i++)
            {
                //根据需求获取需要的描述信息
                var printName = dArray[i].Split(',').ToArray()[0];
                var sn = dArray[i].Split(',').ToArray()[1];
                var usb = dArray[i].Split(',').ToArray()[2];

                _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                    $"检测到打印机: {printName} SN: {sn} USB: {usb}");

                // Devices whose name matches no dictionary entry are skipped without a tip.
                var printerInfo = await GetNewlyConnectedPrinter(printName);

                if (printerInfo != null)
                {
                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "检测到打印机: " + printerInfo.Model);
                    var findAlreadyLoad = LocalPrinter.GetLocalPrinters().FirstOrDefault(p =>
                        PublicHelper.DriverMatch(p.DriverName) ==
                        PublicHelper.ModelMatch(printerInfo.Model));

                    if (findAlreadyLoad == null)
                    {
                        var flag = false;
                        // Stops at the first key containing a name that matches the device, so
                        // each device triggers at most one install. The flag carries the inner
                        // break out to the outer loop.
                        foreach (var item in _dicModelInfoAll)
                        {
                            foreach (var folder in item.Key.Split('、'))
                            {
                                if (PublicHelper.ModelMatch(folder) ==
                                    PublicHelper.ModelMatch(printName))
                                {
                                    // The row to update comes from the last rebuild: same
                                    // normalised model, and the device's USB id contains the row's
                                    // USB id, compared without regard to case.
                                    var updateStatus = PrinterManagements.FirstOrDefault(p =>
                                        PublicHelper.ModelMatch(p.Model) == PublicHelper.ModelMatch(printName) &&
                                        usb.ToUpper().Contains(p.USB.ToUpper()));

                                    updateStatus.InstallStatus = InstallStatusEnum.Installing;

                                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "驱动一键安装 " + printName);
                                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "驱动一键安装 " + updateStatus?.Version);
                                    if (updateStatus.SilentUrl != null && updateStatus.SilentUrl != "" &&
                                        updateStatus.SilentUrl.Substring(updateStatus.SilentUrl.Length - 3, 3) == "zip")
                                    {
                                        bool result;
                                        if (updateStatus.COM != "" && updateStatus.COM != null)
                                        {
                                            var modelName = printName;
                                            result = _httpDown.HttpDownloadBluetooth(updateStatus.SilentUrl,
                                                updateStatus.COM,
                                                ref modelName);
                                            // The Bluetooth routine may rename the model; later
                                            // log lines for this device use the new name.
                                            printName = modelName;
                                        }
                                        else
                                        {
                                            result = _httpDown.HttpDownloadSilent(updateStatus.SilentUrl, printName);
                                        }

                                        if (result)
                                        {
                                            _publicHelper.Tipsshow("UnpluggingUSB".GetLanguage(_globalVariable));
                                        }
                                    }
                                    else if (updateStatus?.Url?.EndsWith("zip") == true)
                                    {
                                        var result = await _httpDown.HttpDownload(updateStatus.Url);
                                    }
                                    else
                                    {
                                        var result = await _httpDown.HttpDownloadExe(updateStatus.Url);
                                    }


                                    flag = true;
                                    break;
                                }
                            }
                            
                            if (flag)
                            {
                                break;
                            }
                        }

                        // A full rebuild after each device that had no installed driver, so the
                        // next device's row lookup sees fresh rows.
                        await DriverInstallationInit();
                    }
                }
            }

            // Also cleared in the catch, so a failed run does not leave one-click install blocked.
            IsInstalling = false;
        }
        catch (Exception ex)
        {
            IsInstalling = false;
        }
    }


    /// <summary>
    /// 驱动列表渲染
    /// </summary>
    /// <returns></returns>
    private async Task DriverInstallationInit()
    {
        // Rebuilds PrinterManagements under _asyncLock in three passes. First, one Installed,
        // Disconnected row for each installed Windows printer with a dictionary match. Next, each
        // connected USB device is linked to a matching row, or gets a new NotInstalled row. Last,
        // the rows are sorted. Errors are logged and leave the list as far as it got.
        try
        {
            using (await _asyncLock.LockAsync())
            {
                // Clear goes through the dispatcher like the adds below, since USB events and
                // installs call this from background threads.
                await Dispatcher.UIThread.InvokeAsync(() => PrinterManagements.Clear());
                // Both sources are read after the clear, so the list always reflects this scan.
                var connectDevices = await GetAllUsbDevices();
                var InitLocalprinter = LocalPrinter.GetLocalPrinters();
                _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                    DateTime.Now.ToString("HH:mm:ss") + "\r\n 搜索已安装驱动" + JsonConvert.SerializeObject(InitLocalprinter, Formatting.Indented));
                _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                    DateTime.Now.ToString("HH:mm:ss") + "\r\n 串行设备" + JsonConvert.SerializeObject(connectDevices, Formatting.Indented));

                // For each installed printer, the first dictionary entry that matches supplies the
                // texts, and the break at the end of the match adds only one row per printer.
                // Printers with no match get no row.
                for (var i = 0; i < InitLocalprinter.Count; i++)
                {
                    foreach (var item in _dicModelInfoAll)
                    {
                        var driverMatch = PublicHelper.DriverMatch(InitLocalprinter[i].DriverName);
                        var modelMatch = PublicHelper.ModelMatch(item.Key);

                        // The second test ignores the key. Any driver whose hyphen-free normal
                        // form contains "J5100" takes the first entry enumerated from the
                        // dictionary.
                        if (driverMatch == modelMatch || driverMatch.Replace("-", "").Contains("J5100"))
                        {
                            // The model shown is the driver name with resolution tags shortened.
                            // For example, "Name(203dpi)" becomes "Name2" and "Name(300dpi)"
                            // becomes "Name3". UnloadDriver shortens names the same way when it
                            // compares.
                            var printerInfo = new PrinterManagementSingleViewModel()
                            {
                                Model = InitLocalprinter[i].DriverName.Replace("(203dpi)", "2")
                                    .Replace("(300dpi)", "3"),
                                DriverName = InitLocalprinter[i].DriverName,
                                USB = InitLocalprinter[i].USB,
                                SystemName = InitLocalprinter[i].SystemName,
                                ConnectStatusEnum = ConnectStatusEnum.Disconnected
                            };

                            // Unknown or null cultures fall to the Chinese texts, so Url is set
                            // for every language.
                            switch (_globalVariable.LanguageTypeDefault?.Name)
                            {
                                case "en-US":
                                    printerInfo.Description = item.Value.en_desc;
                                    printerInfo.Version = item.Value.en_version;
                                    printerInfo.Url = item.Value.en_annex_url;
                                    break;
                                case "zh-CN":
                                default:
                                    printerInfo.Description = item.Value.cn_desc;
                                    printerInfo.Version = item.Value.cn_version;
                                    printerInfo.Url = item.Value.cn_annex_url;
                                    break;
                            }

                            printerInfo.SilentUrl = item.Value.silent_annex_url;
                            printerInfo.InstallStatus = InstallStatusEnum.Installed;

                            await Dispatcher.UIThread.InvokeAsync(() => { PrinterManagements.Add(printerInfo); });
                            break;
                        }
                    }
                }

                for (int i = 0; i < connectDevices.Count; i++)
                {
                    // A connected device is linked to an installed row by matching the driver name
                    // and a USB id that contains the row's. Rows without a USB port (network or COM
                    // queues) are never linked.
                    var findAlreadyLoad = PrinterManagements.Where(r => PublicHelper.DriverMatch(r.DriverName) ==
                                                                        PublicHelper.ModelMatch(connectDevices[i].Name) &&
                                                                        r.USB != null &&
                                                                        connectDevices[i].USB.ToUpper()
                                                                            .Contains(r.USB.ToUpper()))
                        .FirstOrDefault();

                    // The lambda reads connectDevices[i], but it is awaited before the loop moves
                    // on, so it sees the current device. A linked row takes the device's SN and
                    // full USB id and is marked Connected.
                    if (findAlreadyLoad != null)
                    {
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            findAlreadyLoad.ConnectStatusEnum = ConnectStatusEnum.Connected;
                            findAlreadyLoad.SN = connectDevices[i].SN;
                            findAlreadyLoad.USB = connectDevices[i].USB;
                        });


                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                            "已连接已安装" + JsonConvert.SerializeObject(findAlreadyLoad, Formatting.Indented));
                        continue;
                    }

                    // Connected devices with no installed row but with a dictionary match get a
                    // NotInstalled row. Devices matching no key are left off the page.
                    if (_dicModelInfoAll.Any(r => PublicHelper.ModelMatch(connectDevices[i].Name) ==
                                                  PublicHelper.ModelMatch(r.Key)))
                    {
                        var findDic = _dicModelInfoAll.Where(r => PublicHelper.ModelMatch(connectDevices[i].Name) ==
                                                                  PublicHelper.ModelMatch(r.Key)).FirstOrDefault();

                        var pms = new PrinterManagementSingleViewModel();
                        ;
                        pms.Model = connectDevices[i].Name;
                        pms.DriverName = connectDevices[i].Name;
                        pms.SN = connectDevices[i].SN;
                        pms.USB = connectDevices[i].USB;
                        pms.ConnectStatusEnum = ConnectStatusEnum.Disconnected;

                        switch (_globalVariable.LanguageTypeDefault?.Name)
                        {
                            case "en-US":
                                pms.Description = findDic.Value.en_desc;
                                pms.Version = findDic.Value.en_version;
                                pms.Url = findDic.Value.en_annex_url;
                                break;
                            case "zh-CN":
                            default:
                                pms.Description = findDic.Value.cn_desc;
                                pms.Version = findDic.Value.cn_version;
                                pms.Url = findDic.Value.cn_annex_url;
                                break;
                        }

                        pms.SilentUrl = findDic.Value.silent_annex_url;
                        pms.InstallStatus = InstallStatusEnum.NotInstalled;


                        // Overrides the Disconnected set a few lines up, so these rows always end
                        // as Connected.
                        pms.ConnectStatusEnum = ConnectStatusEnum.Connected;
                        await Dispatcher.UIThread.InvokeAsync(() => { PrinterManagements.Add(pms); });


                        _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                            "已连接未安装" + JsonConvert.SerializeObject(pms, Formatting.Indented));
                    }
                }


                // Ranks connected but not installed rows first (1), then connected and installed
                // (2), then disconnected and installed (3), then everything else (4). OrderBy is
                // stable, so rows with the same rank keep the order they were added in.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    var sortedList = PrinterManagements.OrderBy(p =>
                    {
                        if (p.ConnectStatusEnum == ConnectStatusEnum.Connected &&
                            p.InstallStatus == InstallStatusEnum.NotInstalled)
                            return 1;
                        if (p.ConnectStatusEnum == ConnectStatusEnum.Connected &&
                            p.InstallStatus == InstallStatusEnum.Installed)
                            return 2;
                        if (p.ConnectStatusEnum == ConnectStatusEnum.Disconnected &&
                            p.InstallStatus == InstallStatusEnum.Installed)
                            return 3;
                        return 4;
                    }).ToList();

                    // Clearing and re-adding within the same dispatcher call replaces the list
                    // contents in the sorted order.
                    PrinterManagements.Clear();

                    foreach (var item in sortedList)
                    {
                        PrinterManagements.Add(item);
                    }
                });

                _logHelper.WriteInfo(nameof(LocalPrinterViewModel), DateTime.Now.ToString("HH:mm:ss") + "\r\n  打印机列表刷新完成");
            }
        }
        catch (Exception ex)
        {
            _logHelper.WriteError(nameof(LocalPrinterViewModel), ex);
        }
    }


    /// <summary>
    /// Toggles the search box and empties its text. Called through the DropDownOpened global event
    /// bound in the constructor.
    /// </summary>
    private async Task SearchOpen()
    {
        await Task.Delay(1);

        IsSearch = !IsSearch;
        InputText = "";
    }

    /// <summary>
    /// 文本框输入搜索
    /// </summary>
    /// <param name="inputText"></param>
    [RelayCommand]
    public async Task Search(string inputText)
    {
        // Results are cleared first, so an empty or null input leaves FindResult empty. Matching
        // is a case-insensitive substring test on the keys of both config dictionaries, with
        // _dicModelInfo results listed first.
        await Task.Delay(1);
        FindResult.Clear();

        if (string.IsNullOrEmpty(inputText))
        {
            return;
        }

        try
        {
            _dicModelInfo?.Where(r => r.Key.ToLower().Contains(inputText.ToLower())).ToList().ForEach(r =>
            {
                var item = new InstallSingleViewModel();
                item.Model = r.Key;
                item.SystemName = r.Value.system_name;

                // A result counts as installed when any page row with the same normalised model is
                // marked Installed.
                var findItem = PrinterManagements.Where(t =>
                        PublicHelper.ModelMatch(t.Model) == PublicHelper.ModelMatch(r.Key) &&
                        t.InstallStatus == InstallStatusEnum.Installed)
                    .ToList();
                if (findItem != null && findItem.Count > 0)
                {
                    item.InstallStatus = InstallStatusEnum.Installed;
                }
                else
                {
                    item.InstallStatus = InstallStatusEnum.NotInstalled;
                }


                switch (_globalVariable.LanguageTypeDefault.Name)
                {
                    case "en-US":
                        // The description is carried in the result's SN field; DownloadInstall
                        // copies SN back into Description when it builds the page row.
                        item.SN = r.Value.en_desc;
                        item.Version = r.Value.en_version;
                        item.Url = r.Value.en_annex_url;
                        break;
                    case "zh-CN":
                    default:
                        item.SN = r.Value.cn_desc;
                        item.Version = r.Value.cn_version;
                        item.Url = r.Value.cn_annex_url;
                        break;
                }

                item.SilentUrl = r.Value.silent_annex_url;
                FindResult.Add(item);
            });

            _dicModelInfoSeagull?.Where(r => r.Key.ToLower().Contains(inputText.ToLower())).ToList()
                .ForEach(r =>
                    {
                        var item = new InstallSingleViewModel();
                        item.Model = r.Key; //型号
                        // A fixed system name literal for every result from this dictionary; it is
                        // one of the two values DownloadInstall checks to choose the wizard tip
                        // over the unplug tip.
                        item.SystemName = "海鸥"; //系统区分

                        var findItem = PrinterManagements.Where(t =>
                                PublicHelper.ModelMatch(t.Model) == PublicHelper.ModelMatch(r.Key) &&
                                t.InstallStatus == InstallStatusEnum.Installed)
                            .ToList();
                        if (findItem != null && findItem.Count > 0)
                        {
                            item.InstallStatus = InstallStatusEnum.Installed;
                        }
                        else
                        {
                            item.InstallStatus = InstallStatusEnum.NotInstalled;
                        }


                        switch (_globalVariable.LanguageTypeDefault.Name)
                        {
                            case "en-US":
                                item.SN = r.Value.en_desc;
                                item.Version = r.Value.en_version;
                                item.Url = r.Value.en_annex_url;
                                break;
                            case "zh-CN":
                            default:
                                item.SN = r.Value.cn_desc;
                                item.Version = r.Value.cn_version;
                                item.Url = r.Value.cn_annex_url;
                                break;
                        }

                        item.SilentUrl = r.Value.silent_annex_url;
                        FindResult.Add(item);
                    }
                );
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "Search发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 驱动程序安装
    /// </summary>
    /// <param name="pmd"></param>
    [RelayCommand]
    private async Task DownloadInstall(InstallSingleViewModel pmd)
    {
        // Installs the driver for a search result. The result row must be found in FindResult by
        // normalised model and SystemName, or nothing happens. An Installing row is added to the
        // page, and the download and install then run on a started background task, which updates
        // both rows and finally rebuilds the list.
        try
        {
            await Task.Delay(1);

            var findItem = FindResult.Where(t => PublicHelper.ModelMatch(t.Model) ==
                                                 PublicHelper.ModelMatch(pmd.Model) &&
                                                 t.SystemName == pmd.SystemName).FirstOrDefault();
            if (findItem != null)
            {
                findItem.InstallStatus = InstallStatusEnum.Installing;
            }
            else
            {
                return;
            }

            var singleViewModel = new PrinterManagementSingleViewModel
            {
                Url = pmd.Url,
                SilentUrl = pmd.SilentUrl,
                State = pmd.State,
                Model = pmd.Model,
                Version = pmd.Version,
                Description = pmd.SN,
                InstallStatus = InstallStatusEnum.Installing,
                SystemName = pmd.SystemName //系统区分
            };


            // The add happens on the caller's thread, which is the UI thread when the command
            // comes from the view.
            lock (_printerManagementLock)
            {
                PrinterManagements.Add(singleViewModel);
            }


            // The method returns once the task has started; the later status changes are
            // marshalled back to the UI thread.
            var task = new Task(async () =>
            {
                _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                    $"驱动安装 型号:{pmd.Model} 版本:{pmd.Version} 系统:{pmd.SystemName}" +
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                bool result = false;
                // Same installer choice as AutomaticInstall: silent zip (Bluetooth routine when a
                // COM port is set), then zip Url, then exe. The Bluetooth routine may rename
                // pmd.Model, and the success branch then looks the page row up by that name.
                if (pmd.SilentUrl != null && pmd.SilentUrl != "" &&
                    pmd.SilentUrl.Substring(pmd.SilentUrl.Length - 3, 3) == "zip")
                {
                    if (pmd.COM != "" && pmd.COM != null)
                    {
                        var modelName = pmd.Model;
                        result = _httpDown.HttpDownloadBluetooth(pmd.SilentUrl, pmd.COM, ref modelName);
                        pmd.Model = modelName;
                    }
                    else
                    {
                        result = _httpDown.HttpDownloadSilent(pmd.SilentUrl, pmd.Model);
                    }
                }
                else if (pmd.Url?.EndsWith("zip") == true)
                {
                    result = await _httpDown.HttpDownload(pmd.Url);
                }
                else
                {
                    result = await _httpDown.HttpDownloadExe(pmd.Url);
                }

                _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                    $"安装结果:{result}" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // On failure the last row in the list is marked NotInstalled. That is the row
                // added above only if nothing was appended since.
                if (!result)
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        lock (_printerManagementLock)
                        {
                            PrinterManagements.Last().InstallStatus = InstallStatusEnum.NotInstalled;
                        }

                        findItem.InstallStatus = InstallStatusEnum.NotInstalled;
                    });

                    _publicHelper.Tipsshow("Driver_Install_Failed".GetLanguage(_globalVariable));
                }
                else
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        lock (_printerManagementLock)
                        {
                            // On success the first row whose Model equals pmd.Model exactly is
                            // marked Installed, if there is one.
                            var updateStatus =
                                PrinterManagements.FirstOrDefault(p => p.Model == pmd.Model);

                            if (updateStatus != null)
                            {
                                updateStatus.InstallStatus = InstallStatusEnum.Installed;
                            }
                        }

                        findItem.InstallStatus = InstallStatusEnum.Installed;
                    });

                    // Results from the two system names checked here get the driver wizard tip;
                    // all others get the unplug-USB tip.
                    if (pmd.SystemName != "Seagull" && pmd.SystemName != "海鸥")
                    {
                        _publicHelper.Tipsshow("UnpluggingUSB".GetLanguage(_globalVariable));
                    }
                    else
                    {
                        _publicHelper.Tipsshow("DriverWizard".GetLanguage(_globalVariable));
                    }
                }

                // The rebuild replaces every row anyway, so the statuses set above show only until
                // it finishes.
                await DriverInstallationInit();
            });

            task.Start();
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "DownloadInstall发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }


    /// <summary>
    /// 升级程序安装
    /// </summary>
    /// <param name="pms"></param>
    [RelayCommand]
    private void DownloadUpdate(PrinterManagementSingleViewModel pms)
    {
        // Reinstalls or updates the driver for an existing page row on a started background task,
        // then rebuilds the list. Unlike DownloadInstall, it has no Bluetooth or COM branch.
        try
        {
            var task = new Task(async () =>
            {
                pms.InstallStatus = InstallStatusEnum.Installing;
                bool result;
                // A null SilentUrl passes the first test, but the null-conditional Substring
                // yields null, which is not "zip", so it falls through to the Url checks. An empty
                // SilentUrl fails the first test.
                if (pms?.SilentUrl != "" && pms?.SilentUrl?.Substring(pms.SilentUrl.Length - 3, 3) == "zip")
                {
                    result = _httpDown.HttpDownloadSilent(pms.SilentUrl, pms.Model);
                    if (result)
                    {
                        _publicHelper.Tipsshow("UnpluggingUSB".GetLanguage(_globalVariable));
                    }
                }
                else if (pms?.Url?.EndsWith("zip") == true)
                {
                    result = await _httpDown.HttpDownload(pms.Url);
                }
                else
                {
                    result = await _httpDown.HttpDownloadExe(pms?.Url);
                }

                // Set from the background task without the dispatcher; the rebuild that follows
                // replaces the row.
                pms.InstallStatus = result ? InstallStatusEnum.Installed : InstallStatusEnum.NotInstalled;
                await DriverInstallationInit();
            });

            task.Start();
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "DownloadUpdate发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 驱动卸载
    /// </summary>
    /// <param name="pms"></param>
    /// <returns></returns>
    [RelayCommand]
    private async Task UnloadDriver(PrinterManagementSingleViewModel pms)
    {
        // Uninstalls the driver behind a page row and then reports, checks and rebuilds.
        // CanUnloadDriver stays false for the whole run, including while a confirmation prompt
        // waits.
        try
        {
            _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                DateTime.Now.ToString("HH:mm:ss") + "\r\n 卸载机器" + JsonConvert.SerializeObject(pms, Formatting.Indented));

            CanUnloadDriver = false;

            await Task.Delay(1);
            // Rows never installed are refused with a tip; the finally block still restores
            // CanUnloadDriver.
            if (pms.InstallStatus == InstallStatusEnum.NotInstalled)
            {
                _publicHelper.Tipsshow("Driver_Not_Installed_No_Need_To_Uninstall".GetLanguage(_globalVariable));
                return;
            }

            // Bluetooth models need a yes/no answer before going on. The prompt's callback waits
            // 100 ms and then completes tcs with the user's choice. The callback is unbound once
            // the answer arrives, and a no ends the uninstall.
            if (pms.Model.Contains("SP460BT") || pms.Model.Contains("SP410BT"))
            {
                _publicHelper.Tipsshow("Uninstall_Bluetooth_And_Normal_Driver_Confirm".GetLanguage(_globalVariable));

                tcs = new TaskCompletionSource<bool>();
                unloadAction = async (r) =>
                {
                    await Task.Delay(100);
                    tcs.SetResult(r);
                };

                _globalEvent.Bind_PromptConfirmCalk(unloadAction, true);

                bool tcsResult = await tcs.Task;
                _globalEvent.Bind_PromptConfirmCalk(unloadAction, false);
                if (tcsResult == false)
                {
                    return;
                }
            }


            int unResult = -1;
            // Packages delivered as zip, silent or not, are removed by driver name through
            // UnInstallDriver. A return of 0 counts as success; any other value goes on to the
            // installed-printer check below.
            if (pms.SilentUrl != null && pms.SilentUrl != "" &&
                pms.SilentUrl.Substring(pms.SilentUrl.Length - 3, 3) == "zip")
            {
                unResult = Helpers.Lib.Win.Uninstall.UnInstallDriver(pms.DriverName);
            }
            else if (pms.Url?.EndsWith("zip") == true)
            {
                unResult = Helpers.Lib.Win.Uninstall.UnInstallDriver(pms.DriverName);
            }
            else
            {
                // Rows of this SystemName are uninstalled by running the first DriverWizard.exe
                // found under the fixed folder. Success here rebuilds and raises the
                // network-printer check event; when no wizard is found, only a tip is shown.
                if (pms.SystemName == "Seagull")
                {
                    if (TryFindAndExecuteExeRecursive(@"C:\Seagull", "DriverWizard.exe"))
                    {
                        await DriverInstallationInit();
                        await _globalEvent.Exec_AddNetWorkPrinterCompleteCheck();
                        return;
                    }
                    else
                    {
                        _publicHelper.Tipsshow("SeagullTip".GetLanguage(_globalVariable));
                        return;
                    }
                }
                else
                {
                    // Non-Seagull exe packages are uninstalled by running the downloaded
                    // installer. An installer that ran is no proof that the driver went, so
                    // unResult stays -1 and the installed printers are checked below.
                    await _httpDown.HttpDownloadExe(pms?.Url);
                }
            }


            // A direct success skips the check of the installed printers.
            if (unResult == 0)
            {
                _publicHelper.Tipsshow("Uninstall_Success".GetLanguage(_globalVariable));
                await DriverInstallationInit();
                await _globalEvent.Exec_AddNetWorkPrinterCompleteCheck();
                return;
            }

            _logHelper.WriteInfo(nameof(LocalPrinterViewModel), DateTime.Now.ToString("HH:mm:ss") + "\r\n 卸载Result" + unResult);

            // Fallback check: the uninstall counts as failed while any installed printer's driver
            // name, shortened the same way as in DriverInstallationInit, still equals the row's
            // model.
            var printerAll = LocalPrinter.GetLocalPrinters();

            _logHelper.WriteInfo(nameof(LocalPrinterViewModel),
                DateTime.Now.ToString("HH:mm:ss") + "\r\n 搜索已安装驱动" + JsonConvert.SerializeObject(printerAll, Formatting.Indented));

            foreach (var item in printerAll)
            {
                // For example, a row modelled "Name2" still fails if a printer with driver
                // "Name(203dpi)" remains.
                if (item.DriverName.Replace("(203dpi)", "2").Replace("(300dpi)", "3") == pms.Model)
                {
                    _publicHelper.Tipsshow("Driver_Uninstall_Failed".GetLanguage(_globalVariable));
                    await DriverInstallationInit();
                    return;
                }
            }


            // Reached when no installed printer still matches. Success is then reported even
            // though unResult was not 0.
            _publicHelper.Tipsshow("Uninstall_Success".GetLanguage(_globalVariable));
            await DriverInstallationInit();
            await _globalEvent.Exec_AddNetWorkPrinterCompleteCheck();
            return;
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "UnloadDriver发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        finally
        {
            // Runs on every return path, including the early ones and errors, so the uninstall
            // command is always enabled again.
            _logHelper.WriteInfo(nameof(LocalPrinterViewModel), DateTime.Now.ToString("HH:mm:ss") + "\r\n 卸载刷新");
            CanUnloadDriver = true;
        }
    }


    /// <summary>
    /// 递归方式，查找指定目录及其子目录下的.exe文件
    /// </summary>
    /// <param name="folderPath"></param>
    /// <returns></returns>
    public static bool TryFindAndExecuteExeRecursive(string folderPath, string exeName)
    {
        // Returns false for a missing folder, no match, or any error such as a directory that
        // cannot be read.
        if (!Directory.Exists(folderPath))
        {
            return false;
        }

        try
        {
            //搜索本目录下的 = SearchOption.TopDirectoryOnly；搜索子目录 =SearchOption.AllDirectories
            string[] files = Directory.GetFiles(folderPath, exeName, SearchOption.AllDirectories);

            if (files.Length > 0)
            {
                // Runs the first match that GetFiles returns and blocks until the process exits,
                // so the caller's await does not resume before the wizard closes.
                Process.Start(files[0]).WaitForExit();
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// 打印机设置
    /// </summary>
    /// <param name="pms"></param>
    [RelayCommand]
    private void SettingPrinter(PrinterManagementSingleViewModel pms)
    {
        // Opens the Windows printer properties for the row's DriverName through PrinterHelper.
        _printerHelper.OpenPrinterProperties(pms.DriverName);
    }

    /// <summary>
    /// 打印任务窗口
    /// </summary>
    /// <param name="pms"></param>
    /// <returns></returns>
    [RelayCommand]
    public async Task ShowPrintTask(PrinterManagementSingleViewModel pms)
    {
        // Builds a print job view model for the row and asks the global event to switch the view
        // to it.
        var print = new PrintJobListViewModel(pms, _printerHelper, _globalEvent, _logHelper);
        await _globalEvent.Exec_ViewSwitch(print, "AutoInstallViewModel");
    }

    /// <summary>
    /// 打印测试页
    /// </summary>
    /// <param name="driverName"></param>
    /// <returns></returns>
    [RelayCommand]
    private async Task PrintTestPage(string driverName)
    {
        try
        {
            await Task.Delay(1);

            // printui prints the test page wherever rundll32.exe runs; elsewhere Process.Start
            // throws and the catch logs it.
            {
                // printui's /k prints a test page and /n names the printer. Double quotes are
                // removed from the name so it cannot end the quoted argument early; a null name
                // gives an empty quoted name.
                var cmd = new ProcessStartInfo
                {
                    FileName = "rundll32.exe",
                    Arguments = $"printui.dll,PrintUIEntry /k /n\"{driverName?.Replace("\"", "")}\"",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                };

                Process.Start(cmd);

                return;
            }
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(NetworkPrinterViewModel),
                "PrintTestPage发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    [RelayCommand]
    public async Task TextInput()
    {
        await Task.Delay(1);
        // Runs Search with the current text box value.
        await Search(InputText);
    }

    [RelayCommand]
    private async Task OpenSearch()
    {
        // Opens search through the global event, which the constructor bound to SearchOpen.
        await _globalEvent.Exec_DropDownOpened();
    }

    [RelayCommand]
    private void ShowMoreOptions(PrinterManagementSingleViewModel pms)
    {
        // Remembers which row's model the popup is about, and toggles the popup open or closed.
        Model = pms.Model;
        IsMoreOptionsPopupOpen = !IsMoreOptionsPopupOpen;
    }


    [RelayCommand]
    private async Task UpdateFirmware(PrinterManagementSingleViewModel pms)
    {
        // Resolves the main view model from the app host, selects its second top tab and shows
        // that tab's content, then raises the upgrade jump event with the row. The tab list must
        // hold at least two items.
        var main = App.Host.Services.GetRequiredService<MainViewModel>();
        main.TopTabItems[1].IsSelected = true;
        main.CurrentContent = main.TopTabItems[1].Content;

        _globalEvent.Exec_JumpToUpgrade(pms);
    }

    [RelayCommand]
    private void ShowProductDetails(PrinterManagementSingleViewModel pms)
    {
        try
        {
            // A description containing "DALNERIX" has no vendor pages, so a notice is shown
            // instead. A null Description throws and is logged.
            if (pms.Description.Contains("DALNERIX"))
            {
                _publicHelper.Tipsshow("No_Info".GetLanguage(_globalVariable));
                return;
            }

            // Trim('(') removes '(' characters only at the two ends of the model. For example,
            // "(AB(" becomes "AB", while "A(B" keeps its inner '('.
            var psi = new ProcessStartInfo
            {
                FileName = "https://printer-vendor.example/downloads/" + pms.Model.Trim('('),
                UseShellExecute = true
            };

            Process.Start(psi);
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "ShowProductDetails发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    [RelayCommand]
    private void ShowVideoTutorials(PrinterManagementSingleViewModel pms)
    {
        try
        {
            // Same guard and model trimming as ShowProductDetails, for the video tutorial page.
            if (pms.Description.Contains("DALNERIX"))
            {
                _publicHelper.Tipsshow("No_Info".GetLanguage(_globalVariable));
                return;
            }

            var psi = new ProcessStartInfo
            {
                FileName = "https://printer-vendor.example/modelVideo/" + pms.Model.Trim('('),
                UseShellExecute = true
            };

            Process.Start(psi);
        }
        catch (Exception ex)
        {
            _logHelper.WriteDebug(nameof(LocalPrinterViewModel),
                "ShowVideoTutorials发生错误:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
