/*
 * Each command calls a CloudPrinterHelper method on a pool thread with the row's SN and the
 * current cloud token, or an empty string when there is none. A null result means the server
 * accepted; any other result is failure text, appended to a localized message shown through
 * PublicHelper.Tipsshow. Only unbinding does more than show a message: it also uninstalls a local
 * driver and raises the cloud-printer check event.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.ViewModels.Forms;

namespace DorbeTix.ViewModels.Controls
{
    /// <summary>
    /// One bound cloud device on the cloud-printer page: prints a self-test page, shows its print
    /// jobs, clears its pending jobs, and unbinds it (the local cloud printer named after its serial
    /// is removed with it, then the list is reloaded).
    /// </summary>
    public partial class CloudPrinterSingleViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;
        private readonly HttpDown _httpDown;

        public CloudPrinterSingleViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable, PublicHelper publicHelper, HttpDown httpDown)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
            _httpDown = httpDown;
        }

        public string Model { get; set; }
        public string CustomName { get; set; }
        public int Status { get; set; }
        public string StatusName { get; set; }
        public string UserId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// The key every cloud call and the local uninstall use for this device.
        /// </summary>
        public string SN { get; set; }
        public long BindTime { get; set; }
        public long FlowExpireTime { get; set; }
        public string Iccid { get; set; }
        public string Imei { get; set; }
        public long LastOnlineTime { get; set; }
        public int SimStatus { get; set; }
        public string NetworkType { get; set; }
        public string SimStatusName { get; set; }
        public string SurplusFlow { get; set; }
        public string Command { get; set; }

        private bool _isUninstalling;
        /// <summary>
        /// Raises change notification, so a view can mark or disable the row while an unbind runs.
        /// </summary>
        public bool IsUninstalling { get => _isUninstalling; set => SetProperty(ref _isUninstalling, value); }

        [RelayCommand]
        public async Task PrintSelfTest()
        {
            var rs = await Task.Run(() => CloudPrinterHelper.PrintSelfTest(SN, AuthorizeHelper.CloudToken ?? ""));
            await _publicHelper.Tipsshow(rs == null ? "Submit_Success".GetLanguage(_globalVariable) : "Submit_Fail".GetLanguage(_globalVariable) + ":" + rs);
        }

        [RelayCommand]
        public async Task ShowPrintTask(CloudPrinterSingleViewModel printer)
        {
            // Opens the job list for the printer passed as the command parameter, which need not
            // be this row, passing the "AutoInstallViewModel" name to the switch.
            await _globalEvent.Exec_ViewSwitch(new CloudPrintJobListViewModel(printer, _globalEvent), "AutoInstallViewModel");
        }

        [RelayCommand]
        public async Task UnbindEquipment()
        {
            // Set before the server call and reset in finally, so it clears on success, on the
            // early return and on an exception.
            IsUninstalling = true;
            try
            {
                var rs = await Task.Run(() => CloudPrinterHelper.UnbindEquipment(SN, AuthorizeHelper.CloudToken ?? ""));
                // A refused unbind stops here, leaving the local driver untouched.
                if (rs != null)
                {
                    await _publicHelper.Tipsshow("Driver_Uninstall_Failed".GetLanguage(_globalVariable) + ":" + rs);
                    return;
                }
                try
                {
                    // Runs the uninstall from the CloudDriven\Driver folder under the app's base
                    // directory, naming the printer by SN.
                    await _httpDown.UninstallDriverAsAdminAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudDriven\\Driver"), SN);
                }
                catch
                {
                    // The device is unbound already; a local printer left behind does not undo that.
                }
                await _publicHelper.Tipsshow("Uninstall_Success".GetLanguage(_globalVariable));
                // Raised after the success message, so the list refresh comes once the user has
                // been told.
                await _globalEvent.Exec_AddCloudPrinterCompleteCheck();
            }
            finally
            {
                IsUninstalling = false;
            }
        }

        [RelayCommand]
        public async Task CancelTask()
        {
            var rs = await Task.Run(() => CloudPrinterHelper.CancelTask(SN, AuthorizeHelper.CloudToken ?? ""));
            // Unlike PrintSelfTest, success here shows "Completed".
            await _publicHelper.Tipsshow(rs == null ? "Completed".GetLanguage(_globalVariable) : "Submit_Fail".GetLanguage(_globalVariable) + ":" + rs);
        }
    }
}
