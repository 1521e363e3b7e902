/*
 * Adds a network printer by hand from an entered IP address and port. Confirm opens a TCP printer
 * object through the shared PrinterHandle, sends each model-query command, keeps the first
 * non-empty reply and disposes the handle. It then matches the reply against the keys of
 * GlobalData.AppConfig.DicModelInfo and fills a PrinterManagementSingleViewModel with driver data
 * for the current language. The matched driver is downloaded, and a silent zip package is also
 * installed through DriverSetup.exe. Every outcome shows a localized tip, and success also awaits
 * the network-printer-added check; Cancel switches back to AutoInstallViewModel.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Logs;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using DorbeTix.Helpers.Extensions;


namespace DorbeTix.ViewModels.Forms
{
    public partial class HandAddPrinterViewModel : ViewModelBase
    {
        public readonly IGlobalEvent _globalEvent;
        GlobalVariable _globalVariable;
        LogHelper _logHelper;
        HttpDown _httpDown;
        PublicHelper _publicHelper;
        private string _ipAddress;
        private string _port;

        /// <summary>
        /// One handle lives as long as the view model; each Confirm run gives it a new printer
        /// object and disposes it once the model query is done.
        /// </summary>
        PrinterHandle _printerhandle = new PrinterHandle();
        public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }
        public string Port { get => _port; set => SetProperty(ref _port, value); }

        public HandAddPrinterViewModel(IGlobalEvent globalEvent,
            GlobalVariable globalVariable,
            LogHelper logHelper,
            HttpDown httpDown,
            PublicHelper publicHelper)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _logHelper = logHelper;
            _httpDown = httpDown;
            _publicHelper = publicHelper;
            // Path.Combine with an empty first part returns "Logs/HandAddPrinter" unchanged, so
            // the log folder is relative to the process working directory.
            _logHelper.Init(System.IO.Path.Combine("", "Logs/HandAddPrinter"), "HandAddPrinterViewModel", ".log");
        }

        [RelayCommand]
        public async Task Confirm()
        {
            // The command hands control back to its caller here, before the connection attempt and
            // the blocking query below.
            await Task.Delay(1);
            // The connection string has the form "TCP,<ip>,<port>"; an empty or malformed field
            // throws here and gets the not-found message.
            PrinterObject po;
            try
            {
                po = PrinterObject.CreatePrinterObject("TCP," + IpAddress + "," + Port);
            }
            catch (Exception)
            {
                _publicHelper.Tipsshow("Printer_Not_Found".GetLanguage(_globalVariable));
                return;
            }
            _printerhandle.SetPrinter(po);
            // A printer object that is not open after being handed to the handle ends the command
            // before any query command is written.
            if (!po.IsOpen)
            {
                _publicHelper.Tipsshow("Printer_Not_Found".GetLanguage(_globalVariable));
                return;
            }
            string model = string.Empty;
            // Every command in the list is written, even after a model is found; each write waits
            // 100 ms (blocking the thread) before reading, and the reply is ASCII-decoded with NUL
            // padding trimmed from both ends.
            CommonCommand.getPrintModelCommand.ForEach(r =>
            {
                _printerhandle.WriteData(r);
                Thread.Sleep(100);
                byte[] bys = _printerhandle.ReadData();
                var result = Encoding.ASCII.GetString(bys)
                .Trim('\0')
                ;
                // Only the first reply that is still non-empty after underscores are removed
                // becomes the model, so "_" alone lets a later reply win.
                if (string.IsNullOrEmpty(model))
                {
                    model = result.Replace("_", "");
                }
            });
            // The connection is closed before the driver lookup, so downloads and installs run
            // without the printer handle open.
            _printerhandle.Dispose();
            try
            {
                bool Find = false;
                // The loop returns on the first matching key, so later keys that normalize to the
                // same text are never used.
                foreach (var item in GlobalData.AppConfig.DicModelInfo)
                {
                    string regex = @"\(.*?\)";
                    // Both sides drop spaces, "DALNERIX", "iDPRT" and bracketed parts, and the reply
                    // also drops "-BTPrint". For example, reply "DALNERIX N41 (USB)" and key "iDPRT
                    // N41" both become "N41".
                    if (Regex.Replace(model.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", "").Replace("-BTPrint", ""), regex, string.Empty) ==
                        Regex.Replace(item.Key.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", ""), regex, string.Empty))
                    {
                        Find = true;
                        // Model keeps the reply as read (underscores removed but spaces and brand
                        // text kept), and that text is shown and passed to the downloads.
                        PrinterManagementSingleViewModel vm = new PrinterManagementSingleViewModel() { Model = model };
                        // Any other language name takes the Chinese description, version and Url.
                        switch (_globalVariable.LanguageTypeDefault.Name)
                        {
                            case "en-US":
                                vm.Description = item.Value.en_desc;
                                vm.Version = item.Value.en_version;
                                vm.Url = item.Value.en_annex_url;
                                break;
                            case "zh-CN":
                            default:
                                vm.Description = item.Value.cn_desc;
                                vm.Version = item.Value.cn_version;
                                vm.Url = item.Value.cn_annex_url;
                                break;
                        }
                        vm.SilentUrl = item.Value.silent_annex_url;
                        vm.InstallStatus =  InstallStatusEnum.Installing;
                        //驱动开始静默安装
                        try
                        {
                            _logHelper.WriteDebug("HandAddPrinterViewModel", "驱动安装 型号:" + vm.Model + " 版本:" + vm.Version + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // A SilentUrl ending in "zip" (for example ".../n41.zip") takes the
                            // silent path; any URL shorter than three characters makes Substring
                            // throw, which the catch below reports as a failed install.
                            bool downstate = false;
                            //驱动包是否支持静默安装
                            if (vm.SilentUrl != null && vm.SilentUrl != "" && vm.SilentUrl.Substring(vm.SilentUrl.Length - 3, 3) == "zip")
                            {
                                if (vm.COM != "" && vm.COM != null)
                                {
                                    string model_up = vm.Model;

                                    // The Bluetooth download may rewrite the model through the ref
                                    // argument, so the copy is written back into vm.Model.
                                    downstate = _httpDown.HttpDownloadBluetooth(vm.SilentUrl, vm.COM, ref model_up);
                                    vm.Model = model_up;
                                } else
                                {
                                    downstate = _httpDown.HttpDownloadSilent(vm.SilentUrl, vm.Model);
                                }
                               if(downstate)
                                {
                                    // The raw reply serves as driver name, printer name and
                                    // port-name prefix, and DriverSetup.exe is looked for in the
                                    // folder GetPosFilePath builds from the application base
                                    // directory plus "Test".
                                    downstate = RunDriverSetupAsAdmin(HttpDown.GetPosFilePath(AppDomain.CurrentDomain.BaseDirectory + "Test"), model, model, model, IpAddress, Port);
                                }
                            }
                            //驱动包是zip类型 无安装程序运行
                            else if (vm.Url.Substring(vm.Url.Length - 3, 3) == "zip")
                            {
                                downstate = await _httpDown.HttpDownload(vm.Url);
                            }
                            //驱动包是安装程序
                            else
                            {
                                downstate = await _httpDown.HttpDownloadExe(vm.Url);
                            }
                            if (!downstate)
                            {
                                _publicHelper.Tipsshow("Driver_Install_Failed".GetLanguage(_globalVariable));
                                return;
                            }
                            else
                            {
                                // The added-printer check is awaited before the success tip is
                                // shown.
                                await _globalEvent.Exec_AddNetWorkPrinterCompleteCheck();
                                _publicHelper.Tipsshow("Add_Success".GetLanguage(_globalVariable));
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while downloading or installing ends the command with
                            // the install-failed message.
                            _logHelper.WriteDebug("HandAddPrinterViewModel", "驱动安装 " + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            _publicHelper.Tipsshow("Driver_Install_Failed".GetLanguage(_globalVariable));
                            return;
                        }
                    }
                }
                // Find is still false here only when no key normalized to the same text as the
                // reply.
                if (!Find)
                {
                    _publicHelper.Tipsshow("Printer_Not_Found".GetLanguage(_globalVariable));
                    return;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts DriverSetup.exe (elevated on Windows) and waits for it to finish, so the printer is
        /// there when the list is refreshed. A declined elevation prompt or a missing DriverSetup.exe
        /// throws, and that exception is caught below: false, so the caller reports a failed install.
        /// </summary>
        public static bool RunDriverSetupAsAdmin(string exeDirectory, string driverName, string printerName, string portName, string ipAddress, string port)
        {
            // 构建DriverSetup.exe的完整路径
            string driverFilePath = System.IO.Path.Combine(exeDirectory, "DriverSetup.exe");
            // 构建命令行参数
            string arguments = $"INSTALL NET \"{CleanArgument(driverName)}\" \"{CleanArgument(printerName)}\" \"{CleanArgument(portName)} TCP/IP Port\" {CleanArgument(ipAddress, true)} {CleanArgument(port, true)}";
            // 创建ProcessStartInfo实例
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = driverFilePath,
                Arguments = arguments,
                UseShellExecute = true,
                Verb = OperatingSystem.IsWindows() ? "runas" : "", // 指示应用程序以管理员身份运行
                WorkingDirectory = exeDirectory,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // When Process.Start returns null, WaitForExit is skipped and true is still returned.
            try
            {
                // 使用Process.Start来执行文件
                Process.Start(startInfo)?.WaitForExit();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private static string CleanArgument(string value, bool removeSpaces = false)
        {
            string cleaned = (value ?? string.Empty).Replace("\"", "").TrimEnd('\\');
            return removeSpaces ? cleaned.Replace(" ", "").Replace("\t", "") : cleaned;
        }

        [RelayCommand]
        public async Task Cancel()
        {
            // Passing null for the view model returns to the auto-install view without handing it
            // a new instance.
            await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
        }

    }
}
