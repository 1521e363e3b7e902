/*
 * Lets the user pick a firmware file, asks the USB-connected printer for its model and current
 * version, and then sends the file to the printer on a background thread. SelectFile drives the
 * picker and, on success, calls GetPrinterInfo, which sets up the shared printer handle and
 * subscribes DownloadAction_Printer to its status events. UpdateFirmware is meant to follow a
 * successful selection: it checks the path and the USB device list, then starts
 * DownloadFile_Printer with a routine chosen by JudgmentUpgradeMethods. Status and progress come
 * back through DownloadAction_Printer, which moves onto the UI thread before it updates UpdateItem
 * and IsUpdating or shows tips.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models;
using DorbeTix.Models.Enums;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using System.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia;
using System.IO;
using Avalonia.Controls;
using Avalonia.Threading;
namespace DorbeTix.ViewModels.Pages;
/// <summary>
/// 本地升级
/// 2023/04/23
/// </summary>
public partial class LocalUpgradeViewModel : ViewModelBase
{
    #region 字段
    private readonly LogHelper _logHelper;
    private readonly GlobalVariable _globalVariable;
    private readonly PublicHelper _publicHelper;
    /// <summary>
    /// One handle instance lives as long as the page, so the handler attached in GetPrinterInfo is
    /// the one that receives events from the later transfer on the same handle.
    /// </summary>
    private PrinterHandle _printerhandle = new PrinterHandle();
    private string _selectFileName;
    private string? _selectFilePath;
    private string _currentVersion;
    private bool _isSelectFile;
    private string _model;
    private UpdateItemModel? _updateItem;
    /// <summary>
    /// Starts true; only the Start status in DownloadAction_Printer sets it false, and every other
    /// status sets it back to true.
    /// </summary>
    private bool _isUpdating = true;
    #endregion

    #region 属性
    /// <summary>
    /// 是否升级中
    /// </summary>
    public bool IsUpdating { get => _isUpdating; set => SetProperty(ref _isUpdating, value); }

    /// <summary>
    /// 选择文件名
    /// </summary>
    public string SelectFileName { get => _selectFileName; set => SetProperty(ref _selectFileName, value); }

    /// <summary>
    /// 选择文件路径
    /// </summary>
    public string? SelectFilePath { get => _selectFilePath; set => SetProperty(ref _selectFilePath, value); }

    /// <summary>
    /// 当前版本
    /// </summary>
    public string CurrentVersion { get => _currentVersion; set => SetProperty(ref _currentVersion, value); }

    /// <summary>
    /// 判断是否已选取文件
    /// 用户可以根据文件路径判断固件是否选择正确，否则提供返回上一步操作
    /// </summary>
    public bool IsSelectFile { get => _isSelectFile; set => SetProperty(ref _isSelectFile, value); }

    /// <summary>
    ///     打印机型号
    /// </summary>
    public string Model { get => _model; set => SetProperty(ref _model, value); }

    /// <summary>
    /// 更新进度
    /// </summary>
    public UpdateItemModel? UpdateItem { get => _updateItem; set => SetProperty(ref _updateItem, value); }
    #endregion

    #region 构造函数
    public LocalUpgradeViewModel(LogHelper logHelper, GlobalVariable globalVariable, PublicHelper publicHelper)
    {
        _logHelper = logHelper;
        _globalVariable = globalVariable;
        _publicHelper = publicHelper;
    }
    #endregion


    /// <summary>
    /// 选择文件
    /// </summary>
    [RelayCommand]
    public async Task SelectFile()
    {
        try
        {
            // Cleared first so that a version read for an earlier file does not stay on screen if
            // the picker is cancelled or the printer query fails.
            CurrentVersion = "";
            IStorageFile? file = await DoOpenFilePickerAsync();

            // A cancelled picker returns null and leaves path, name and IsSelectFile as they were;
            // a file whose local path does not exist clears them and throws, and the catch below
            // turns that into a console message.
            if (file is not null && File.Exists(file.Path.LocalPath))
            {
                SelectFilePath = file.Path.LocalPath;
                SelectFilePath = file.Path.LocalPath;
                SelectFileName = file.Name;

                using (var stream = await file.OpenReadAsync())
                using (var reader = new StreamReader(stream))
                {
                    // Set before the printer query, so the next step is shown even if
                    // GetPrinterInfo reads nothing from the printer.
                    IsSelectFile = true;
                    await GetPrinterInfo();
                }
            }
            else if (file is not null)
            {
                SelectFilePath = null;
                SelectFilePath = null;
                SelectFileName = null;
                throw new FileNotFoundException("Selected file does not exist.");
            }
        }
        catch (Exception ex)
        {
            // Every failure here, including a missing main window in DoOpenFilePickerAsync, goes
            // to the console only; the user sees no tip.
            Console.WriteLine(ex.Message);
            return;
        }
    }

    private async Task<IStorageFile?> DoOpenFilePickerAsync()
    {
        ///开启FilePicker的方法类似，但是需要注意，当前调用的Window 和FilePicker的关系。
        ///借用StorageProvider来实现
        var topLevel = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow as TopLevel
                       ?? throw new NullReferenceException("Missing StorageProvider instance.");
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            Title = "Open Text File",
            AllowMultiple = false,
        });

        // A null or empty result from a cancelled dialog maps to null; since AllowMultiple is
        // false, only the first entry is ever used.
        return files?.Count >= 1 ? files[0] : null;
    }


    private async Task GetPrinterInfo()
    {
        // Any exception ends the query silently, so Model and CurrentVersion may hold only what
        // was read before the failure.
        try
        {
            await Task.Delay(1);

            PrinterObject printerobject = PrinterObject.CreatePrinterObject("USB");
            _printerhandle.SetPrinter(printerobject);
            // ClearDelegate runs before DownloadAction_Printer is attached, and this method runs
            // again on every successful file selection.
            _printerhandle.ClearDelegate();
            //下载进度提示
            _printerhandle.DownloadAction += DownloadAction_Printer;
            //重置停止操作标记
            _printerhandle.StopFlag = false;
            //打印机连接后，获取机器码

            byte[] readBackMiByte = new byte[] { 0x1B, 0x1C, 0x5A, 0x5A, 0x5A, 0x47, 0x45, 0x54, 0x4D, 0x41, 0x43, 0x48, 0x0D, 0x0A };
            // Each query follows the same pattern: write a fixed command, wait 100 ms for the
            // reply, read it back, decode it as ASCII and trim the NUL padding.
            _printerhandle.WriteData(readBackMiByte);
            await Task.Delay(100);
            byte[] retDataBack = _printerhandle.ReadData();
            string backMi = System.Text.Encoding.ASCII.GetString(retDataBack).Trim('\0');
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机器码:" + backMi + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            //遍历读机型指令获取机型
            for (int i = 0; i < CommonCommand.getPrintModelCommand.Count; i++)
            {
                // Commands are tried in order and the first non-empty reply wins; if every reply
                // is empty, Model keeps the last empty string, and an empty command list leaves
                // Model unchanged.
                byte[] getModelByte = CommonCommand.getPrintModelCommand[i];
                _printerhandle.WriteData(getModelByte);
                await Task.Delay(100);
                byte[] retModelByte = _printerhandle.ReadData();
                Model = System.Text.Encoding.ASCII.GetString(retModelByte).Trim('\0');
                if (!string.IsNullOrEmpty(Model))
                {
                    break;
                }
            }

            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-机型:" + Model + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            //获取打印机固件版本
            byte[] getVersionByte = new byte[] { 0x1b, 0x1c, 0x26, 0x20, 0x56, 0x31, 0x20, 0x67, 0x65, 0x74, 0x76, 0x61, 0x6c, 0x20, 0x22, 0x70, 0x72,
                0x69, 0x6e, 0x74, 0x65, 0x72, 0x5f, 0x76, 0x65, 0x72, 0x73, 0x69, 0x6f, 0x6e, 0x22, 0x0d, 0x0a};
            _printerhandle.WriteData(getVersionByte);
            await Task.Delay(100);
            byte[] retVersionByte = _printerhandle.ReadData();
            string version = System.Text.Encoding.ASCII.GetString(retVersionByte).Trim('\0');
            // The decoded reply is stored as the version text without any parsing.
            CurrentVersion = version;
            _logHelper.WriteDebug("CloudUpgradeViewModel", "固件升级-当前版本:" + version + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// 下载状态
    /// </summary>
    public void DownloadAction_Printer(DownloadStatusEnum ActionType, object ActionParam)
    {
        // Status events can arrive from the transfer thread; off the UI thread, the same call is
        // posted to the UI dispatcher and this call returns, so every property change below
        // happens on the UI thread.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => DownloadAction_Printer(ActionType, ActionParam));
            return;
        }
        // ActionParam is read as an object array: Success puts element 0 into its message, while
        // Start and Progress read element 1, which must be a boxed int or the cast throws.
        object[]? paramList = ActionParam as object[];
        // UpdateFirmware clears UpdateItem, so the first event of each new transfer creates a
        // fresh progress model here.
        UpdateItem ??= new UpdateItemModel();
        switch (ActionType)
        {
            case DownloadStatusEnum.Exception:
                IsUpdating = true;
                _publicHelper.Tipsshow("Firmware_Failure".GetLanguage(_globalVariable));
                break;
            case DownloadStatusEnum.Success:
                IsUpdating = true;
                _publicHelper.Tipsshow(string.Format("Firmware_Upgrade_Success".GetLanguage(_globalVariable), paramList?[0]));
                break;
            case DownloadStatusEnum.Start:
                // For example, a Start event carrying 500 at index 1 sets Maximum to 500 and
                // Progress to 0, and a later Progress event carrying 250 shows the bar half full.
                UpdateItem.Maximum = (int)paramList![1];
                UpdateItem.Progress = 0;
                IsUpdating = false;
                Task.Delay(50);
                break;
            case DownloadStatusEnum.Progress:
                UpdateItem.Progress = (int)paramList![1];
                break;
            case DownloadStatusEnum.Cancel:
                IsUpdating = true;
                break;
            case DownloadStatusEnum.RestartPrinterFailed:
                IsUpdating = true;
                _publicHelper.Tipsshow("Restart_Printer_Failed".GetLanguage(_globalVariable));
                break;
            case DownloadStatusEnum.FileIsNull:
                IsUpdating = true;
                _publicHelper.Tipsshow("File_Content_Empty".GetLanguage(_globalVariable));
                break;
            // Missing data shows the same general failure text as the Exception status.
            case DownloadStatusEnum.DataIsMissed:
                IsUpdating = true;
                _publicHelper.Tipsshow("Firmware_Failure".GetLanguage(_globalVariable));
                break;
            case DownloadStatusEnum.SlaveResponseFailed:
                IsUpdating = true;
                _publicHelper.Tipsshow("Device_Response_Failed".GetLanguage(_globalVariable));
                break;
            // Any status not listed here only resets IsUpdating and shows no tip, as Cancel does.
            default:
                IsUpdating = true;
                break;
        }
    }

    /// <summary>
    /// 升级
    /// </summary>
    [RelayCommand]
    private async Task UpdateFirmware()
    {
        try
        {
            // Cleared so that the next Start event builds a new progress model instead of reusing
            // the last run's values.
            UpdateItem = null;
            if (string.IsNullOrEmpty(SelectFilePath))
            {
                _publicHelper.Tipsshow("File_Content_Empty".GetLanguage(_globalVariable));
                return;
            }
            // The USB description list is written into a fixed 2000-byte buffer, then decoded as
            // UTF-8 and split on '|'.
            byte[] newOptions = new byte[2000];
            //获取设备列表
            DALNERIXPrinter.GetUsbDescList(newOptions, newOptions.Length);
            //选择设备
            var optionList = Encoding.UTF8.GetString(newOptions).Split('|');
            // Fewer than two pieces means the text held no '|' at all; for example, an empty list
            // gives one piece and shows ErrorMsg2, while "A|B" gives two and carries on.
            if (optionList.ToArray().Length <= 1)
            {
                _publicHelper.Tipsshow("ErrorMsg2".GetLanguage(_globalVariable));
                return;
            }
            // The transfer runs on a background thread so it does not block the UI;
            // JudgmentUpgradeMethods asks for update_firmware: PrinterUpdate_Bin (0) when the printer
            // is silent, PrinterUpdate_Industry (2) when it answers OK.
            if (!_printerhandle.JudgmentUpgradeMethods(SelectFilePath))
            {
                // IsBackground means this thread will not keep the process running if the
                // application closes during an upgrade.
                new Thread(() => { DownloadFile_Printer(0); }) { IsBackground = true }.Start();
            }
            else
            {
                new Thread(() => { DownloadFile_Printer(2); }) { IsBackground = true }.Start();
            }
        }
        catch (Exception ex)
        {
            // Failures before the thread starts, including one from JudgmentUpgradeMethods, are
            // logged and then shown with the exception message inserted into the localized text.
            _logHelper.WriteDebug("CloudUpgradeViewModel", "UpdateFirmware:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            _publicHelper.Tipsshow(string.Format("Firmware_Upgrade_Exception".GetLanguage(_globalVariable), ex.Message));
        }
    }

    /// <summary>
    ///返回
    /// </summary>
    [RelayCommand]
    public void Cancel()
    {
        // Only hides the selected-file step; SelectFilePath and SelectFileName keep their values,
        // so UpdateFirmware would still use the earlier path.
        IsSelectFile = false;
    }

    /// <summary>
    /// 下载固件文件到打印机
    /// </summary>
    /// <param name="Param"></param>
    private void DownloadFile_Printer(int Param)
    {
        try
        {
            // Any value other than 0, 1 or 2 does nothing; the routines report their outcome
            // through DownloadAction events rather than return values.
            switch (Param)
            {
                case 0:
                    _printerhandle.PrinterUpdate_Bin(SelectFilePath);
                    break;
                case 1:
                    _printerhandle.PrinterUpdate_Bin_R42P(SelectFilePath);
                    break;
                case 2:
                    _printerhandle.PrinterUpdate_Industry(SelectFilePath);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Exceptions on the transfer thread are only logged; no tip is shown from here, and
            // IsUpdating changes only if the handle raised a status event.
            _logHelper.WriteDebug("CloudUpgradeViewModel", "DownloadInstall:" + ex.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
