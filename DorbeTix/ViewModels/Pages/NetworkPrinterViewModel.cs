/*
 * Backs a page listing network printers installed on this machine that match models known from the
 * app configuration, with commands acting on each row. At construction, and whenever the
 * add-network-printer check completes or an uninstall finishes, a refresh runs under a lock. The
 * refresh clears the list, reads the local Ethernet printers and matches their normalized names
 * against the model dictionary. For each match it adds a row with a localized description, version
 * and download URLs. Row commands print a test page, open printer properties, show the print
 * queue, uninstall a driver, toggle a popup, jump to firmware upgrade or open web pages.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.Lib.Win;
using DorbeTix.Logs;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using Microsoft.Extensions.DependencyInjection;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace DorbeTix.ViewModels.Pages;

/// <summary>
/// Plain data holder for a USB controller's name, device ID, manufacturer and status as settable
/// strings.
/// </summary>
public class UsbControllerInfo
{
    public string Name { get; set; }
    public string DeviceID { get; set; }
    public string Manufacturer { get; set; }
    public string Status { get; set; }
}

/// <summary>
/// Same fields as UsbControllerInfo plus description, serial-number and USB strings, all null until
/// assigned.
/// </summary>
public class UsbDeviceInfo
{
    public string Name { get; set; }
    public string DeviceID { get; set; }
    public string Manufacturer { get; set; }
    public string Status { get; set; }
    public string Description { get; set; }
    public string SN { get; set; }
    public string USB { get; set; }
}

public partial class NetworkPrinterViewModel : ViewModelBase
{
    #region Private Members

    private readonly IGlobalEvent _globalEvent;
    /// <summary>
    /// Maps a model key to data with per-language description, version and download URL plus a
    /// silent-install URL; it is loaded from config once and scanned on every refresh.
    /// </summary>
    private Dictionary<string, PostRequest.Data> _dicModelInfo;
    private readonly GlobalVariable _globalVariable;
    private readonly LogHelper _logHelper;
    private readonly PrinterHelper _printerHelper;
    private readonly PublicHelper _publicHelper;
    private readonly AsyncLock _asyncLock = new AsyncLock();

    #endregion Private Members

    #region 绑定值

    private string _model;
    private bool _isMoreOptionsPopupOpen;

    #endregion 绑定值

    #region get set

    public string Model { get => _model; set => SetProperty(ref _model, value); }
    /// <summary>
    /// Toggled by ShowMoreOptions, while Model records which row the popup was last opened from.
    /// </summary>
    public bool IsMoreOptionsPopupOpen { get => _isMoreOptionsPopupOpen; set => SetProperty(ref _isMoreOptionsPopupOpen, value); }

    public ObservableCollection<PrinterManagementSingleViewModel> PrinterManagements { get; set; } = new ObservableCollection<PrinterManagementSingleViewModel>();

    #endregion get set

    public NetworkPrinterViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable, LogHelper logHelper, PrinterHelper printerHelper, PublicHelper publicHelper)
    {
        _globalEvent = globalEvent;
        _globalVariable = globalVariable;
        _logHelper = logHelper;

        _dicModelInfo = GlobalData.AppConfig.DicModelInfo;
        _printerHelper = printerHelper;
        _publicHelper = publicHelper;

        // Registers the refresh as the callback of the add-network-printer completion event, so
        // the list reloads after a printer is added through the search view.
        _globalEvent.Bind_AddNetWorkPrinterCompleteCheckCalk(DriverInstallationInit, true);

        //确定日志名称和路径
        string relativeDir = Path.Combine("", "Logs/NetworkPrinter");
        // Sets the log folder and base name before the first refresh, which may need to write to
        // it.
        _logHelper.Init(relativeDir, "NetworkPrinterViewModel", ".log");

        //窗口载入
        DriverInstallationInit();
    }

    /// <summary>
    /// ViewModel绑定
    /// </summary>
    public override void InitBinding()
    {
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <returns></returns>
    private async Task DriverInstallationInit()
    {
        try
        {
            // The list is cleared before the delay, so the page shows no rows while the scan runs.
            // This method runs again after the add-printer check completes and after an uninstall,
            // and is not awaited in either place, so runs take the lock one at a time and never
            // interleave their rows.
            using var refresh = await _asyncLock.LockAsync();
            PrinterManagements.Clear();
            await Task.Delay(1000);
            // Only Ethernet-connected printers are read here; each one yields at most one row, and
            // printers with no matching dictionary entry are left out.
            List<PrinterManagementSingleViewModel> InitLocalprinter = LocalPrinter.GetLocalETHPrinters();
            for (int i = 0; i < InitLocalprinter.Count; i++)
            {
                // Both names are normalized before comparing: spaces and two brand tokens are
                // removed, a -BTPrint suffix is removed on the printer side only, and every
                // parenthesized group is dropped, e.g. 'AB 410 (203dpi)' becomes 'AB410'.
                // Dictionary order decides the winner when several keys match, because the break
                // stops after the first.
                foreach (KeyValuePair<string, PostRequest.Data> item in _dicModelInfo)
                {
                    //去掉括号的数据
                    if (System.Text.RegularExpressions.Regex.Replace(
                        InitLocalprinter[i].Model.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", "").Replace("-BTPrint", ""), @"\(.*?\)", string.Empty)
                        == System.Text.RegularExpressions.Regex.Replace(item.Key.Replace(" ", "").Replace("DALNERIX", "").Replace("iDPRT", ""), @"\(.*?\)", string.Empty))
                    {
                        PrinterManagementSingleViewModel printerManagementSingleViewModel = new()
                        {
                            Model = InitLocalprinter[i].Model,
                            IP = InitLocalprinter[i].IP,
                        };
                        // Only en-US and zh-CN fill Description, Version and Url; any other
                        // language name leaves them unset, while SilentUrl below is still copied.
                        switch (_globalVariable.LanguageTypeDefault.Name)
                        {
                            case "en-US":
                                printerManagementSingleViewModel.Description = item.Value.en_desc;
                                printerManagementSingleViewModel.Version = item.Value.en_version;
                                printerManagementSingleViewModel.Url = item.Value.en_annex_url;
                                break;

                            case "zh-CN":
                                printerManagementSingleViewModel.Description = item.Value.cn_desc;
                                printerManagementSingleViewModel.Version = item.Value.cn_version;
                                printerManagementSingleViewModel.Url = item.Value.cn_annex_url;
                                break;
                        }
                        printerManagementSingleViewModel.SilentUrl = item.Value.silent_annex_url;
                        // Every row is marked Installed because it comes from a printer already
                        // present on the system.
                        printerManagementSingleViewModel.InstallStatus = InstallStatusEnum.Installed;
                        PrinterManagements.Add(printerManagementSingleViewModel);
                        // Short pause between additions so rows appear one after another.
                        await Task.Delay(100);
                        break;
                    }
                }
            }
        }
        catch (Exception ce)
        {
            // A failure ends the refresh keeping the rows added so far; the message is logged with
            // a timestamp appended.
            _logHelper.WriteDebug("LocalPrinterViewModel", "DriverInstallationInit " + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 点击添加打印机
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    public async Task AddPrinter()
    {
        // Taken from the DI container rather than constructed, so whether a fresh instance is
        // shown depends on its registration.
        UDPSearchPrinterViewModel u = App.Host.Services.GetRequiredService<UDPSearchPrinterViewModel>();
        await _globalEvent.Exec_ViewSwitch(u, "AutoInstallViewModel");
    }

    /// <summary>
    /// 点击打印测试页
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    [RelayCommand]
    private async Task PrintTestPage(string model)
    {
        try
        {
            await Task.Delay(1);
            // printui prints the test page wherever rundll32.exe runs; elsewhere Process.Start
            // throws and the catch logs it.
            {
                // The model string is the printer name, wrapped in quotes so a name with spaces
                // stays one argument.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "rundll32.exe",
                    Arguments = $@"printui.dll,PrintUIEntry /k /n""{model}""",
                    UseShellExecute = true,
                    CreateNoWindow = true
                });
            }
        }
        catch (Exception ce)
        {
            _logHelper.WriteDebug("NetworkPrinterViewModel", "PrintTestPage发生错误:" + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    /// <summary>
    /// 打印队列
    /// </summary>
    /// <param name="pms"></param>
    /// <returns></returns>
    [RelayCommand]
    public async Task ShowPrintTask(PrinterManagementSingleViewModel pms)
    {
        // Built directly from the selected row and this page's helpers, so each click gets a new
        // queue view.
        PrintJobListViewModel printJobListViewModel = new(pms, _printerHelper, _globalEvent, _logHelper);
        await _globalEvent.Exec_ViewSwitch(printJobListViewModel, "AutoInstallViewModel");
    }

    /// <summary>
    /// 设置打印机
    /// </summary>
    [RelayCommand]
    private void SettingPrinter(PrinterManagementSingleViewModel pms)
    {
        // The printer is addressed by the row's Model string.
        _printerHelper.OpenPrinterProperties(pms.Model);
    }

    /// <summary>
    /// 点击卸载驱动
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task UnloadDriver(string model)
    {
        try
        {
            if (model == null)
                return;
            await Task.Delay(1);
            // A zero return counts as success; any other value is checked against the drivers
            // still installed before reporting.
            if (Uninstall.UnInstallDriver(model) == 0)
            {
                _publicHelper.Tipsshow(("Uninstall_Success").GetLanguage(_globalVariable));
            }
            else
            {
                List<PrinterManagementSingleViewModel> printerManagementSingleViewModelList = LocalPrinter.GetLocalPrinters();
                foreach (PrinterManagementSingleViewModel item in printerManagementSingleViewModelList)
                {
                    // Driver names get their dpi suffix rewritten before comparing, e.g.
                    // 'XY(203dpi)' becomes 'XY2' and 'XY(300dpi)' becomes 'XY3'; a driver still
                    // present under the given model means the uninstall failed.
                    if (item.DriverName.Replace("(203dpi)", "2").Replace("(300dpi)", "3") == model)
                    {
                        _publicHelper.Tipsshow(("Driver_Uninstall_Failed").GetLanguage(_globalVariable));
                        // Returning here skips the refresh, so the list stays as it was.
                        return;
                    }
                }
                // No installed driver matches the model, so it is reported as removed despite the
                // nonzero code.
                _publicHelper.Tipsshow(("Uninstall_Success").GetLanguage(_globalVariable));
            }
            // Reached after either success report, reloading the list to drop the uninstalled
            // printer.
            DriverInstallationInit();
        }
        catch (Exception ce)
        {
            _logHelper.WriteDebug("LocalPrinterViewModel", "UnloadDriver发生错误:" + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }

    //查看更多功能
    [RelayCommand]
    private void ShowMoreOptions(PrinterManagementSingleViewModel pms)
    {
        Model = pms.Model;
        // The flag is flipped rather than set, so a click on another row while the popup is open
        // closes it while still updating Model.
        IsMoreOptionsPopupOpen = !IsMoreOptionsPopupOpen;
    }

    //更新固件
    [RelayCommand]
    private async Task UpdateFirmware(PrinterManagementSingleViewModel pms)
    {
        MainViewModel mainViewModel = App.Host.Services.GetRequiredService<MainViewModel>();
        // Switches the main window to the second top tab before raising the upgrade jump with the
        // selected row.
        mainViewModel.TopTabItems[1].IsSelected = true;
        mainViewModel.CurrentContent = mainViewModel.TopTabItems[1].Content;
        _globalEvent.Exec_JumpToUpgrade(pms);
    }

    //查看产品详情
    [RelayCommand]
    private void ShowProductDetails(PrinterManagementSingleViewModel pms)
    {
        // Trim('(') removes '(' only at the two ends of the model, e.g. '(AB 410' gives 'AB 410';
        // UseShellExecute opens the resulting address in the default browser.
        Process.Start(new ProcessStartInfo { FileName = "https://cn.vendor.example/downloads/" + pms.Model.Trim('('), UseShellExecute = true });
    }

    //查看视频教程
    [RelayCommand]
    private void ShowVideoTutorials(PrinterManagementSingleViewModel pms)
    {
        // Builds the address the same way as product details, under the video tutorial path.
        Process.Start(new ProcessStartInfo { FileName = "https://cn.vendor.example/modelVideo/" + pms.Model.Trim('('), UseShellExecute = true });
    }
}
