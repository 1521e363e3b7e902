/*
 * Finds nearby Bluetooth devices, links the chosen one to a serial (COM) port through a native
 * library, and then downloads and installs a matching driver. InitBinding starts SearchBluetooth,
 * which fills BluetoothDrivers. The user picks BluetoothDriverSelected and runs NextStep, which
 * gets the MAC and port from ConnectBluetoothDeviceAsync and removes the MAC suffix from the model
 * name. With a port it calls InstallDriver at once; without one it shows the password form and
 * installs from that form's OnPasswordEntered callback. The Com field is shared: NextStep and the
 * callback write it, and InstallDriver reads it to choose the Bluetooth download path.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DorbeTix.Helpers;
using DorbeTix.ViewModels.Pages;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models;
using DorbeTix.ViewModels;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using DorbeTix.Views.Bluetooth;
using InTheHand.Net.Sockets;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using static System.Collections.Specialized.BitVector32;

namespace DorbeTix.ViewModels.Forms
{
    public partial class BluetoothInstallDriverViewModel : ViewModelBase
    {

        /// <summary>
        /// Services passed in by the constructor. InstallDriver uses all of them for logging,
        /// downloads, localized tips and the completion event.
        /// </summary>
        private IGlobalEvent _globalEvent;
        private LogHelper _logHelper;
        private HttpDown _httpDown;
        private GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;

        /// <summary>
        /// SearchBluetooth clears and refills this list on each search, so it only holds the latest
        /// result.
        /// </summary>
        public ObservableCollection<BluetoothDriverSingleViewModel> BluetoothDrivers { get; set; } = new ObservableCollection<BluetoothDriverSingleViewModel>();

        /// <summary>
        /// Device listing, MAC lookup and COM port lookup all go through this helper instance.
        /// </summary>
        private BluetoothHelperEx BluetoothHelper = new BluetoothHelperEx();
        

        private BluetoothDriverSingleViewModel _bluetoothDriverSelected;
        /// <summary>
        /// NextStep does nothing while this is null; its Model string is also the source of the MAC
        /// and the model name.
        /// </summary>
        public BluetoothDriverSingleViewModel BluetoothDriverSelected
        {
            get { return _bluetoothDriverSelected; }
            set { SetProperty(ref _bluetoothDriverSelected, value); }
        }

        /// <summary>
        /// 是否输入密码
        /// </summary>
        private bool _isInputPassword;
        /// <summary>
        /// When true, the view shows the password form in InputPasswordContent. InitBinding resets
        /// it, and a successful install from the password callback also resets it.
        /// </summary>
        public bool IsInputPassword
        {
            get { return _isInputPassword; }
            set { SetProperty(ref _isInputPassword, value); }
        }

        private bool _isSearching;
        /// <summary>
        /// InitBinding reads this to avoid starting a second search while one is running.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetProperty(ref _isSearching, value); }
        }

        private bool _isInstalling;
        /// <summary>
        /// True from the start of NextStep until it returns, including the early returns.
        /// </summary>
        public bool IsInstalling
        {
            get { return _isInstalling; }
            set { SetProperty(ref _isInstalling, value); }
        }

        private BluetoothPasswordInputViewModel _inputPasswordContent;
        /// <summary>
        /// NextStep resolves a new instance from the service container each time a password is
        /// needed.
        /// </summary>
        public BluetoothPasswordInputViewModel InputPasswordContent
        {
            get { return _inputPasswordContent; }
            set { SetProperty(ref _inputPasswordContent, value); }
        }
        public BluetoothInstallDriverViewModel(IGlobalEvent globalEvent, LogHelper logHelper, HttpDown httpDown, GlobalVariable globalVariable, PublicHelper publicHelper)
        {
            _globalEvent = globalEvent;
            _logHelper = logHelper;
            _httpDown = httpDown;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
            // Path.Combine with an empty first part leaves the relative folder
            // "Logs/BluetoothInstallDriver".
            _logHelper.Init(Path.Combine("", "Logs/BluetoothInstallDriver"), "BluetoothInstallDriverViewModel", ".log");
        }
        /// <summary>
        /// Skips starting a second search while one is running; the search runs on the thread pool
        /// so the caller returns at once. Each opening starts at the device list.
        /// </summary>
        public override void InitBinding()
        {
            IsInputPassword = false;
            if (!IsSearching)
            {
                Task.Run(async () =>
                {
                    await SearchBluetooth();
                });
            }
        }

        #region 搜索蓝牙

        /// <summary>
        /// 未搜索到设备提示框
        /// </summary>
        [ObservableProperty]
        private bool isPromptBox;

        [RelayCommand]
        public async Task SearchBluetooth()
        {
            // Yields at once, so even a direct call hands a task back before any state changes.
            await Task.Delay(1);
            try
            {
                IsPromptBox = false;
                IsSearching = true;
                // Short pause so the UI can show the searching state before the list is cleared.
                await Task.Delay(50);
                BluetoothDrivers.Clear();
                BluetoothDrivers.AddRange(await BluetoothHelper.GetBluetoothDevice());
                // An empty result and a thrown exception end the same way, with the not-found
                // prompt shown and searching turned off.
                if (BluetoothDrivers.Count == 0)
                {
                    IsPromptBox = true;
                }

                IsSearching = false;
            }
            catch (Exception e)
            {
                IsPromptBox = true;
                IsSearching = false;
            }
        }
        #endregion

        #region 连接蓝牙（下一步）
        #region 蓝牙
        /// <summary>
        /// Returns the MAC and the port, or two empty strings if any native or lookup call throws.
        /// The MAC lookup runs before the try block, so its exceptions reach the caller. The port
        /// is empty when neither lookup finds one, and NextStep treats that as a request for a
        /// password.
        /// </summary>
        public async Task<(string,string)> ConnectBluetoothDeviceAsync()
        {
            var mac = BluetoothHelper.GetBluetoothDeviecMac(BluetoothDriverSelected.Model);
            string com = "";
            try
            {
                await Task.Run(() =>
                {
                    // Clears any earlier link for this address before connecting, so the connect
                    // that follows starts from a clean state. The native calls take the address as
                    // "0x" plus the MAC.
                    BTCommDisconnectCOM("0x" + mac);
                    BTCommRemove("0x" + mac);
                });
                var st = await Task.Run(() =>
                {
                    return BTCommConnectCOM("0x" + mac, "");
                });
                // A successful native connect is followed by a port query by MAC. A failed one
                // falls back to the helper lookup with an empty password.
                if(st)
                    com = await Task.Run(() =>
                    {
                        return BTHelper.QueryBTHPorts(mac);
                    });
                else
                    com = await Task.Run(() =>
                    {
                        return BluetoothHelper.GetBluetoothDeviecCOMInfo(BluetoothDriverSelected.Model, "");
                    });

                return (mac,com);
            }
            catch (Exception e)
            {
                return ("","");
            }
        }
        #endregion

        #region 安装驱动
        /// <summary>
        /// Model names are compared after removing spaces, "iDPRT" and "DALNERIX", so "iDPRT SP410" and
        /// "DALNERIX SP410" both match "SP410". Only the first match is installed.
        /// </summary>
        private async Task InstallDriver(string BluetoothDriverSelectedModel)
        {
            bool ExistenceDrive = false;
            // Scans the configured model list and stops at the first key whose normalized form
            // equals the selected model.
            foreach(var k in GlobalData.AppConfig.DicModelInfo)
            {
                if (k.Key.Replace(" ", "").Replace("iDPRT", "").Replace("DALNERIX", "") == BluetoothDriverSelectedModel.Replace(" ", "").Replace("iDPRT", "").Replace("DALNERIX", ""))
                {
                    ExistenceDrive = true;
                    PrinterManagementSingleViewModel printermanagementsingleviewmodel = new PrinterManagementSingleViewModel();

                    printermanagementsingleviewmodel.ConnectType = 1;//临时用，非蓝牙赋1
                    printermanagementsingleviewmodel.Model = BluetoothDriverSelectedModel;
                    printermanagementsingleviewmodel.State = "";
                    printermanagementsingleviewmodel.Version = k.Value.cn_version;
                    printermanagementsingleviewmodel.SN = "";
                    printermanagementsingleviewmodel.Url = k.Value.cn_annex_url;
                    printermanagementsingleviewmodel.SilentUrl = k.Value.silent_annex_url;
                    // Takes the port from the Com field set by NextStep or the password callback;
                    // a non-empty port selects the Bluetooth download below.
                    printermanagementsingleviewmodel.COM = Com;

                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "蓝牙安装驱动 " + printermanagementsingleviewmodel.Model);
                    _logHelper.WriteInfo(nameof(LocalPrinterViewModel), "蓝牙安装驱动 " + printermanagementsingleviewmodel.Version);
                    bool result;
                    // The silent package is used when its URL ends in "zip". With a port,
                    // HttpDownloadBluetooth gets the URL and the port, and may rewrite the model
                    // through its ref argument.
                    if (printermanagementsingleviewmodel.SilentUrl != null && printermanagementsingleviewmodel.SilentUrl != "" && printermanagementsingleviewmodel.SilentUrl.Substring(printermanagementsingleviewmodel.SilentUrl.Length - 3, 3) == "zip")
                    {
                        if(printermanagementsingleviewmodel.COM != "" && printermanagementsingleviewmodel.COM != null)
                        {
                            var model = printermanagementsingleviewmodel.Model;
                            result = _httpDown.HttpDownloadBluetooth(printermanagementsingleviewmodel.SilentUrl, printermanagementsingleviewmodel.COM, ref model);
                            printermanagementsingleviewmodel.Model = model;
                        }
                        else
                        {
                            // Without a port, the silent package is installed. On success the user
                            // is told to unplug the USB cable.
                            result = _httpDown.HttpDownloadSilent(printermanagementsingleviewmodel.SilentUrl, printermanagementsingleviewmodel.Model);
                            if (result)
                            {
                                _publicHelper.Tipsshow("UnpluggingUSB".GetLanguage(_globalVariable));
                            }
                        }
                    }
                    else
                    {
                        // With no usable silent package, the regular URL is used: an address
                        // ending in "zip" goes to HttpDownload, and any other ending goes to
                        // HttpDownloadExe.
                        if (printermanagementsingleviewmodel.Url.Substring(printermanagementsingleviewmodel.Url.Length - 3, 3) == "zip")
                        {
                            result = await _httpDown.HttpDownload(printermanagementsingleviewmodel.Url);
                        }
                        else
                        {
                            result = await _httpDown.HttpDownloadExe(printermanagementsingleviewmodel.Url);
                        }
                    }
                    // On success the global event runs the local-printer completion check. On
                    // failure a tip is shown.
                    if (result)
                    {
                        await _globalEvent.Exec_AddLocalPrinterCompleteCheck();
                    }
                    else
                    {
                        _publicHelper.Tipsshow("Driver_Install_Failed".GetLanguage(_globalVariable));
                    }
                    // Only the first matching model is installed.
                    break;
                }
            }

            // Shown only when no configured model matched.
            if(!ExistenceDrive)
            {
                _publicHelper.Tipsshow("Bluetooth_Drive_Not_Found".GetLanguage(_globalVariable));
            }
        }
        #endregion

        #region 点击下一步
        /// <summary>
        /// Shared state: written by NextStep and the password callback, and read by InstallDriver.
        /// </summary>
        public string Com = "";
        public string ModelName = "";
        [RelayCommand]
        public async Task NextStep()
        {
            if (BluetoothDriverSelected == null)
            {
                return;
            }

            // Raised before the connect so the UI shows progress; the delay gives it time to
            // render.
            IsInstalling = true;
            await Task.Delay(50); // 确保UI更新

            Com = "";
            string mac = "";
            (mac,Com) = await ConnectBluetoothDeviceAsync();

                // Both a failed connect (empty MAC) and a MAC shorter than four characters stop
                // here, and the install-failed tip is shown.
                if (string.IsNullOrEmpty(mac) || mac.Length < 4)
                {
                    _publicHelper.Tipsshow("Driver_Install_Failed".GetLanguage(_globalVariable));
                    IsInstalling = false;
                    await Task.Delay(50);
                    return;
                }
                // Uses the last four MAC characters. For example, a MAC "001122AABBCC" gives
                // "BBCC", and a model "SP410-BBCC" becomes "SP410".
                string iSN = new string(mac.Skip(mac.Length - 4).Take(4).ToArray());
                var BluetoothDriverSelectedModel = BluetoothDriverSelected.Model.Replace("-" + iSN, "");

            // No port was found without a PIN, so the user is asked for one. IsInstalling is
            // cleared right away, and the install happens later in the callback.
            if (Com == "")
            {
                IsInputPassword = true;
                InputPasswordContent = App.Host.Services.GetRequiredService<BluetoothPasswordInputViewModel>();
                // The handler captures the stripped model name, so the install uses the same model
                // the connect step worked out.
                InputPasswordContent.OnPasswordEntered +=async (password) =>
                {
                    // The port is looked up with the password before it is checked. An empty
                    // password only shows a tip; a refused one (no port) fails.
                    Com = BluetoothHelper.GetBluetoothDeviecCOMInfo(BluetoothDriverSelected.Model, password);
                    if (!string.IsNullOrEmpty(password) && Com != "")
                    {
                        await InstallDriver(BluetoothDriverSelectedModel);
                        IsInputPassword = false;
                    }
                    else
                    {
                        _publicHelper.Tipsshow((password == "" ? "Please_Enter_Bluetooth_Password" : "Driver_Install_Failed").GetLanguage(_globalVariable));
                    }
                };
                IsInstalling = false;
                await Task.Delay(50);
                return;
            }
            // A port was found without a password, so the driver installs directly.
            await InstallDriver(BluetoothDriverSelectedModel);
            IsInstalling = false;
            await Task.Delay(50);


        }
        #endregion
        #endregion

        #region 取消
        [RelayCommand]
        public void Cancel()
        {
            // Returns to the auto-install view without installing anything.
            _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
        }

        #endregion

        #region 蓝牙连接
        /// <summary>
        /// Native Bluetooth serial functions using the cdecl convention. The connect function
        /// reports success as a bool, and the others return nothing.
        /// </summary>
        [DllImport("BTCommLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool BTCommConnectCOM(string pstrAddress, string pszPin);

        [DllImport("BTCommLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BTCommDisconnectCOM(string pstrAddress);

        [DllImport("BTCommLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BTCommRemove(string pstrAddress);

        //蓝牙连接拖动窗口
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        private static List<BluetoothDeviceInfo> BluetoothDeviceList = new List<BluetoothDeviceInfo>();
        private static BluetoothClient client = new BluetoothClient();
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        #endregion
    }
}
