/*
 * Reads a printer's identity over USB or TCP, asks a cloud service whether newer firmware exists,
 * downloads it, and writes it to the printer. GetPrinterInfo queries the printer and hands model,
 * code and version to getPrinter. getPrinter chains two form POSTs and starts DownloadInstall when
 * the cloud version is higher. DownloadInstall leaves _strFilePath set, and UpdateFirmware needs
 * that path, so a check must come first. The write runs on a background thread and reports back
 * through DownloadAction_Printer, which moves every update onto the UI thread; _printerhandle,
 * _strFilePath, updateType and _portSetting are shared across these steps.
 */
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using ICSharpCode.SharpZipLib.Tar;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Pages
{
    public partial class CloudUpgradeViewModel : ViewModelBase
    {
        /// <summary>
        /// Services passed in through the constructor; they are used for logging, tips and
        /// localized text lookup.
        /// </summary>
        private readonly IGlobalEvent _globalEvent;
        private readonly LogHelper _logHelper;
        private readonly GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;

        /// <summary>
        /// Set from the cloud's update_type in getPrinter and reset to 0 by Initialization. In
        /// DownloadFile_Printer, 0 selects PrinterUpdate_Bin and 1 selects PrinterUpdate_Bin_R42P;
        /// any other value writes nothing.
        /// </summary>
        private int updateType = 0;

        
        /// <summary>
        /// Set to the first non-empty reply in the model query loop of GetPrinterInfo.
        /// </summary>
        public string Model
        {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

       
        /// <summary>
        /// The version string the printer reported, shown as soon as getPrinter starts.
        /// </summary>
        public string CurrenVersion
        {
            get { return _currenVersion; }
            set { SetProperty(ref _currenVersion, value); }
        }
        
        /// <summary>
        /// The cloud's firmware version, or the printer's own version when the second request finds
        /// no revision.
        /// </summary>
        public string OnlineVersion
        {
            get { return _onlineVersion; }
            set { SetProperty(ref _onlineVersion, value); }
        }
        
        /// <summary>
        /// True once the cloud returned a firmware revision for this printer, false when it
        /// returned none.
        /// </summary>
        public bool IsUpdating
        {
            get { return isUpdating; }
            set { SetProperty(ref isUpdating, value); }
        }

        /// <summary>
        /// Becomes true only after a download succeeds or a write ends. UpdateFirmware clears it
        /// while writing, and every callback status except Start and Progress sets it again.
        /// </summary>
        public bool CanUpdated
        {
            get { return canUpdated; }
            set { SetProperty(ref canUpdated, value); }
        }

        
        /// <summary>
        /// File name returned by the download, or empty when the download gave no file.
        /// </summary>
        public string SelectFileName
        {
            get { return _selectFileName; }
            set { SetProperty(ref _selectFileName, value);}
        }

        /// <summary>
        /// Full path of the downloaded firmware, built as the base directory plus "Firmware\\" plus
        /// the returned name. While it is empty, UpdateFirmware returns without doing anything.
        /// </summary>
        private string _strFilePath = "";
        /// <summary>
        /// The connection string of the last check; UpdateFirmware checks the USB device list only
        /// when this is "USB".
        /// </summary>
        private string _portSetting = "USB";
        
        /// <summary>
        /// Progress model for the write. UpdateFirmware sets it to null and the first callback
        /// creates a new one.
        /// </summary>
        public UpdateItemModel UpdateItem { get => _updateItem; set => SetProperty(ref _updateItem, value); }

        #region 字段
        private string _model;
        private string _currenVersion;
        private string _onlineVersion;
        private bool isUpdating;
        private bool canUpdated;
        private string _selectFileName;
        private UpdateItemModel _updateItem;
        /// <summary>
        /// A single handle kept for the life of the view model; SetPrinter rebinds it to each new
        /// connection.
        /// </summary>
        PrinterHandle _printerhandle = new PrinterHandle();
        #endregion

        #region 构造
        public CloudUpgradeViewModel(LogHelper logHelper, IGlobalEvent globalEvent, GlobalVariable globalVariable, PublicHelper publicHelper)
        {
            _logHelper = logHelper;
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;

            // The delegate type of the event decides which GetPrinterInfo overload gets bound
            // here.
            _globalEvent.Bind_LocalUpgradeCalk(GetPrinterInfo, true);
            _globalEvent.Bind_JumpToUpgradeCalk(UpgradeAuto, true);
            // Path.Combine with an empty first part gives the relative "Logs/CloudUpgrade"
            // unchanged.
            _logHelper.Init(Path.Combine("" , $"Logs/CloudUpgrade"), "CloudUpgradeViewModel", ".log");
        }
        #endregion

        #region 方法
        /// <summary>
        /// Clears every result of an earlier check, so an old version, file or enabled button is
        /// not shown alongside the new check.
        /// </summary>
        async Task Initialization()
        {
            SelectFileName = "";
            CurrenVersion = "";
            OnlineVersion = "";
            CanUpdated = false;
            // The previous check's firmware file and method go too, so Upgrade after a new check
            // writes only what that check downloaded.
            _strFilePath = "";
            updateType = 0;
            // UpdateItem can be null here, for example after UpdateFirmware cleared it and before
            // any callback arrived.
            if (UpdateItem != null) UpdateItem.Progress = 0;
        }
        #endregion


        #region 获取打印机信息
        [RelayCommand]
        async Task GetPrinterInfo()
        {
            // The one-millisecond delay makes the method yield once before the printer is queried.
            await Task.Delay(1);
            Initialization();
            _portSetting = "USB";
            // Always opens USB; the string overload below accepts any connection string.
            PrinterObject printerObj = PrinterObject.CreatePrinterObject("USB");

            _printerhandle.SetPrinter(printerObj);
            // If the connection fails the method stops here with the fields already cleared, so
            // nothing stale remains enabled.
            if (!printerObj.IsOpen)
            {
                _publicHelper.Tipsshow("Not_Connected_USB".GetLanguage(_globalVariable));
                return;
            }
            // Clearing before adding keeps only one DownloadAction_Printer subscription, so each
            // status arrives once however many checks were run.
            _printerhandle.ClearDelegate();
            _printerhandle.DownloadAction += DownloadAction_Printer;

            _printerhandle.StopFlag = false;
            // A fixed command. After a 100 ms wait, the reply is read as ASCII and trailing NULs
            // are stripped; the resulting text becomes the printer code sent as model_code in the
            // first cloud request.
            byte[] buff = { 0x1B, 0x1C, 0x5A, 0x5A, 0x5A, 0x47, 0x45, 0x54, 0x4D, 0x41, 0x43, 0x48, 0x0D, 0x0A };
            _printerhandle.WriteData(buff);
            System.Threading.Thread.Sleep(100);
            byte[] bUserIdReceivingBuffer = _printerhandle.ReadData();
            string userId = Encoding.ASCII.GetString(bUserIdReceivingBuffer).Trim('\0');
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机器码:" + userId + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Each command in the list is tried in turn until one gets a non-empty reply. If every
            // reply is empty, Model stays empty.
            for (int i = 0; i < CommonCommand.getPrintModelCommand.Count; i++)
            {
                var b = CommonCommand.getPrintModelCommand[i];
                _printerhandle.WriteData(b);
                System.Threading.Thread.Sleep(100);
                byte[] bUserIdReceivingBuffer1 = _printerhandle.ReadData();
                Model = Encoding.ASCII.GetString(bUserIdReceivingBuffer1).Trim('\0');
                if(!string.IsNullOrEmpty(Model))
                {
                    break;
                }
            }
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机型:" + Model + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // A fixed command whose reply, cleaned the same way, becomes the printer version used
            // for the comparison and for CurrenVersion.
            byte[] buff1 = { 0x1B, 0x1C, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x76, 0x61, 0x6C, 0x20, 0x22, 0x70, 0x72, 0x69, 0x6E, 0x74, 0x65, 0x72, 0x5F, 0x76, 0x65, 0x72, 0x73, 0x69, 0x6F, 0x6E, 0x22, 0x0D, 0x0A };
            _printerhandle.WriteData(buff1);
            System.Threading.Thread.Sleep(100);
            byte[] bUserIdReceivingBuffer2 = _printerhandle.ReadData();
            var Version = Encoding.ASCII.GetString(bUserIdReceivingBuffer2).Trim('\0');
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-当前版本:" + Version + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Both cloud requests run synchronously inside this call.
            getPrinter(Model, userId, Version);
        }

        /// <summary>
        /// Takes a connection string such as "USB" or the "TCP,&lt;ip&gt;,9100" form built by
        /// UpgradeAuto. It stores the string in _portSetting so a later UpdateFirmware knows
        /// whether to check for USB devices.
        /// </summary>
        async Task GetPrinterInfo(string str)
        {
            await Task.Delay(1);
            Initialization();
            _portSetting = str;
            PrinterObject printerObj = PrinterObject.CreatePrinterObject(str);

            _printerhandle.SetPrinter(printerObj);
            if (!printerObj.IsOpen)
            {
                _publicHelper.Tipsshow("Not_Connected_USB".GetLanguage(_globalVariable));
                return;
            }
            _printerhandle.ClearDelegate();
            _printerhandle.DownloadAction += DownloadAction_Printer;

            _printerhandle.StopFlag = false;
            byte[] buff = { 0x1B, 0x1C, 0x5A, 0x5A, 0x5A, 0x47, 0x45, 0x54, 0x4D, 0x41, 0x43, 0x48, 0x0D, 0x0A };
            _printerhandle.WriteData(buff);
            System.Threading.Thread.Sleep(100);
            byte[] bUserIdReceivingBuffer = _printerhandle.ReadData();
            string userId = Encoding.ASCII.GetString(bUserIdReceivingBuffer).Trim('\0');
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机器码:" + userId + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            for (int i = 0; i < CommonCommand.getPrintModelCommand.Count; i++)
            {
                var b = CommonCommand.getPrintModelCommand[i];
                _printerhandle.WriteData(b);
                System.Threading.Thread.Sleep(100);
                byte[] bUserIdReceivingBuffer1 = _printerhandle.ReadData();
                Model = Encoding.ASCII.GetString(bUserIdReceivingBuffer1).Trim('\0');
                if (!string.IsNullOrEmpty(Model))
                {
                    break;
                }
            }
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机型:" + Model + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            byte[] buff1 = { 0x1B, 0x1C, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x76, 0x61, 0x6C, 0x20, 0x22, 0x70, 0x72, 0x69, 0x6E, 0x74, 0x65, 0x72, 0x5F, 0x76, 0x65, 0x72, 0x73, 0x69, 0x6F, 0x6E, 0x22, 0x0D, 0x0A };
            _printerhandle.WriteData(buff1);
            System.Threading.Thread.Sleep(100);
            byte[] bUserIdReceivingBuffer2 = _printerhandle.ReadData();
            var Version = Encoding.ASCII.GetString(bUserIdReceivingBuffer2).Trim('\0');
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-当前版本:" + Version + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            getPrinter(Model, userId, Version);
        }

        #region 云端请求
        /// <summary>
        /// 获取打印机版本信息
        /// </summary>
        /// <param name="model"></param>
        /// <param name="printercode"></param>
        /// <param name="printerVersion"></param>
        void getPrinter(string model, string printercode, string printerVersion)
        {
            try
            {
                PostRequest.ModelMappingFind formData = new PostRequest.ModelMappingFind()
                {
                    model_code = printercode,
                    model_name = model,
                };
                CurrenVersion = printerVersion;
                var nameValueCollection = new System.Collections.Specialized.NameValueCollection();
                // Each public field of the request object becomes one form value named after that
                // field. Any exception in either request, including a null field value, lands in
                // the catch below.
                foreach (var item in formData.GetType().GetFields())
                {
                    nameValueCollection.Add(item.Name, item.GetValue(formData).ToString());
                }

                WebClient client = new WebClient();
                // Both settings are process-wide on ServicePointManager, so they apply to every
                // later request in the application, not only this client.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var result = client.UploadValues(PostRequest.modelMappingFind, "POST", nameValueCollection);
                var responseString = System.Text.Encoding.UTF8.GetString(result);
                var respModel = JsonConvert.DeserializeObject<PostRequest.ModelMappingRoot>(responseString);
                // The null-conditional check sends a null or unparsable-to-object response to the
                // not-found branch, the same way as a non-200 code.
                if (respModel?.code == 200)
                {
                    // Kept for DownloadFile_Printer, which runs later on another thread.
                    updateType = respModel.data.update_type;
                    PostRequest.RevDownload formData1 = new PostRequest.RevDownload()
                    {
                        model_code = respModel.data.model_code,
                        firm_printer_v = printerVersion,
                        model_sn ="",
                        rev_type = "FMW",
                        tool_version = "",
                        app_printer_v = "",
                    };
                    nameValueCollection = new System.Collections.Specialized.NameValueCollection();
                    foreach (var item in formData1.GetType().GetFields())
                    {
                        nameValueCollection.Add(item.Name, item.GetValue(formData1).ToString());
                    }

                    WebClient client1 = new WebClient();
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    result = client1.UploadValues(PostRequest.getPrinterCode, "POST", nameValueCollection);
                    responseString = System.Text.Encoding.UTF8.GetString(result);
                    var respModel1 = JsonConvert.DeserializeObject<PostRequest.RevDownloadRoot>(responseString);
                    if (respModel1?.code == 200)
                    {
                        IsUpdating = true;
                        OnlineVersion = respModel1.data.firm_printer_v;
                        _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-线上版本:" + respModel1.data.firm_printer_v + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        // A download starts only when the online version is strictly higher. For
                        // example, online "V1.10" against printer "V1.9" compares 1=1, then 10>9,
                        // so the result is 1 and the download runs. Equal or lower versions show
                        // the latest-version tip.
                        if (CompareVersion(respModel1.data.firm_printer_v, printerVersion) > 0)
                        {
                            // The task is not awaited: getPrinter returns at once, and CanUpdated
                            // turns true later when the file arrives.
                            Task t1 = DownloadInstall(respModel1.data);
                        }
                        else
                        {
                            _publicHelper.Tipsshow("Already_Latest_Version".GetLanguage(_globalVariable));
                        }
                    }
                    else
                    {
                        // When there is no revision record, the printer's own version is shown as
                        // the online one.
                        OnlineVersion = printerVersion;
                        IsUpdating = false;
                        _publicHelper.Tipsshow("Already_Latest_Version".GetLanguage(_globalVariable));
                    }
                }
                else
                {
                    _logHelper.WriteDebug("CloudUpgradeViewModel", "获取云端固件文件失败:" + respModel?.msg + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    _publicHelper.Tipsshow("Firmware_Resource_Not_Found".GetLanguage(_globalVariable));
                }
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("CloudUpgradeViewModel", "获取云端固件文件失败:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                _publicHelper.Tipsshow("Firmware_Resource_Not_Found".GetLanguage(_globalVariable));
            }
        }

        /// <summary>
        /// 下载固件文件（线上匹配）
        /// </summary>
        /// <param name="data"></param>
        async Task DownloadInstall(PostRequest.RevDownloadData data)
        {
            try
            {
                string BaseDirAddress = AppDomain.CurrentDomain.BaseDirectory + "Firmware\\";
                string path1 = await HttpDown.HttpDownloadAsync(data.file_url, BaseDirAddress);
                if (string.IsNullOrEmpty(path1))
                {
                    _strFilePath = "";
                    SelectFileName = _strFilePath;
                    _publicHelper.Tipsshow("Firmware_Resource_Not_Found".GetLanguage(_globalVariable));
                }
                else
                {
                    _strFilePath = BaseDirAddress + path1;
                    SelectFileName = path1;
                    CanUpdated = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so CanUpdated stays false and the user sees no tip.
                _logHelper.WriteDebug("CloudUpgradeViewModel", "DownloadInstall:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Compares two firmware versions by their numbers in turn, so "V1.10" is newer than "V1.9";
        /// a missing number counts as 0.
        /// </summary>
        static int CompareVersion(string version, string other)
        {
            // Each run of digits is parsed as a BigInteger, so long numbers cannot overflow; any
            // other characters are ignored, making "V1.2" equal to "1-2". A null string gives an
            // empty list.
            var x = Regex.Matches(version ?? "", @"\d+").Select(m => BigInteger.Parse(m.Value)).ToList();
            var y = Regex.Matches(other ?? "", @"\d+").Select(m => BigInteger.Parse(m.Value)).ToList();
            for (int i = 0; i < Math.Max(x.Count, y.Count); i++)
            {
                // The sign of the first differing number decides the result. For "2.0" against
                // "2", index 1 compares 0 with the implied 0, so the two are equal.
                int c = (i < x.Count ? x[i] : 0).CompareTo(i < y.Count ? y[i] : 0);
                if (c != 0) return c;
            }
            return 0;
        }
        #endregion


        #region 固件升级
        [RelayCommand]
        async Task UpdateFirmware()
        {
            UpdateItem = null;
            try
            {
                // Returns silently when no firmware has been downloaded by a check.
                if (string.IsNullOrEmpty(_strFilePath))
                {
                    return;
                }
                // The native library fills a 2000-byte buffer with USB descriptors separated by
                // '|'. One part or fewer means no USB printer, which blocks a USB write; a TCP
                // connection skips this check.
                Byte[] listbuffer = new Byte[2000];
                DALNERIXPrinter.GetUsbDescList(listbuffer, listbuffer.Length);
                string[] s;
                s = Encoding.UTF8.GetString(listbuffer).Split('|');
                string[] strPrint = s.ToArray();
                if (strPrint.Length <= 1 && _portSetting == "USB")
                {
                    _publicHelper.Tipsshow("ErrorMsg2".GetLanguage(_globalVariable));
                    return;
                }
               
                // The button is disabled before the thread starts, so the write cannot be started
                // twice. A background thread does not keep the process alive on exit.
                CanUpdated = false;
                Thread nThread = new Thread(DownloadFile_Printer) { IsBackground = true };
                nThread.Start();
            }
            catch (Exception ex)
            {
                CanUpdated = true;
                _logHelper.WriteDebug("CloudUpgradeViewModel", "UpdateFirmware:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Runs on the worker thread, and the outcome comes back through DownloadAction events. An
        /// exception thrown here is only logged, so CanUpdated stays false afterwards.
        /// </summary>
        void DownloadFile_Printer()
        {
            try
            {
                switch(updateType)
                {
                    case 0:
                        _printerhandle.PrinterUpdate_Bin(_strFilePath);
                        break;
                    case 1:
                        _printerhandle.PrinterUpdate_Bin_R42P(_strFilePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logHelper.WriteDebug("CloudUpgradeViewModel", "DownloadInstall:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Handles status events from _printerhandle, which may fire on the worker thread. In that
        /// case the call is re-posted to the UI thread and returns, so property changes happen only
        /// on the UI thread.
        /// </summary>
        public void DownloadAction_Printer(DownloadStatusEnum ActionType, object ActionParam)
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => DownloadAction_Printer(ActionType, ActionParam));
                return;
            }
            // Start and Progress read element 1 as an int (maximum and current progress). Success
            // passes element 0 into the localized message format.
            object[] ActionParamEX = ActionParam as object[];
            if (UpdateItem == null)
            {
                UpdateItem = new UpdateItemModel();
            }

            switch (ActionType)
            {
                case DownloadStatusEnum.Exception:
                    {
                        CanUpdated = true;
                        _publicHelper.Tipsshow("Firmware_Failure".GetLanguage(_globalVariable));
                    }
                    break;
                case DownloadStatusEnum.Success:
                    {
                        CanUpdated = true;
                        _publicHelper.Tipsshow(string.Format("Firmware_Upgrade_Success".GetLanguage(_globalVariable), ActionParamEX?[0]));
                    }
                    break;
                case DownloadStatusEnum.Start:
                    {
                        UpdateItem.Maximum = (int)ActionParamEX[1];
                        UpdateItem.Progress = 0;
                    }
                    break;
                case DownloadStatusEnum.Progress:
                    {
                        UpdateItem.Progress = (int)ActionParamEX[1];
                    }
                    break;
                case DownloadStatusEnum.Cancel:
                    {
                        CanUpdated = true;
                    }
                    break;
                case DownloadStatusEnum.RestartPrinterFailed:
                    {
                        _publicHelper.Tipsshow("Restart_Printer_Failed".GetLanguage(_globalVariable));
                        CanUpdated = true;
                    }
                    break;
                case DownloadStatusEnum.FileIsNull:
                    {
                        _publicHelper.Tipsshow("File_Content_Empty".GetLanguage(_globalVariable));
                        CanUpdated = true;
                    }
                    break;
                case DownloadStatusEnum.DataIsMissed:
                    {
                        _publicHelper.Tipsshow("Firmware_Failure".GetLanguage(_globalVariable));
                        CanUpdated = true;
                    }
                    break;
                case DownloadStatusEnum.SlaveResponseFailed:
                    {
                        CanUpdated = true;
                        _publicHelper.Tipsshow("Device_Response_Failed".GetLanguage(_globalVariable));
                    }
                    break;
                // Any status not listed above also re-enables the button.
                default:
                    CanUpdated = true;
                    break;
            }
        }
        #endregion


        /// <summary>
        /// Starts a check for a printer picked from the printer list. A printer with an IP is
        /// reached as "TCP,&lt;ip&gt;,9100"; one without an IP is reached over USB.
        /// </summary>
        public async Task UpgradeAuto(PrinterManagementSingleViewModel pms)
        {
            if (pms.IP != null)
            {
                await GetPrinterInfo("TCP," + pms.IP + ",9100");
            }
            else
            {
                await GetPrinterInfo("USB");
            }
        }
        #endregion
    }
}
