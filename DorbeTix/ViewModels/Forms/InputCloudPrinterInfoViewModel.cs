/*
 * Registers a cloud printer from an entered name, serial number and optional secret. Confirm
 * raises Adding while it works and rejects an empty name or serial. It loads the existing cloud
 * devices with the stored token and rejects a serial or name already in use, then refreshes the
 * cloud token by logging in again as the signed-in user. It then sends the device to
 * AddDeviceInterfaces, where a null result means success. Cancel and ShowHelpDialog both switch
 * back toward AutoInstallViewModel; ShowHelpDialog passes a HelpDeviceInfoViewModel from the
 * host's services.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.ViewModels.Forms
{
    public partial class InputCloudPrinterInfoViewModel : ViewModelBase
    {
        readonly IGlobalEvent _globalEvent;
        private readonly PublicHelper _publicHelper;
        readonly GlobalVariable _globalVariable;

        private string _name;
        private string _equipmentSn;
        private string _equipmentSecret;

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string? EquipmentSn { get => _equipmentSn; set => SetProperty(ref _equipmentSn, value); }

        public string? EquipmentSecret { get => _equipmentSecret; set => SetProperty(ref _equipmentSecret, value); }

        /// <summary>
        /// Starts false, is set true at the start of Confirm, and is set false again on each path
        /// in Confirm that returns or finishes without an exception.
        /// </summary>
        public bool? Adding { get => _adding; set => SetProperty(ref _adding, value); }
        bool? _adding = false;

        public InputCloudPrinterInfoViewModel(IGlobalEvent globalEvent,
            GlobalVariable globalVariable,
            PublicHelper publicHelper)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
        }

        [RelayCommand]
        public async Task Confirm()
        {
            Adding = true;
            if (string.IsNullOrEmpty(Name) ||
                string.IsNullOrEmpty(EquipmentSn))
            {
                Adding = false;
                _publicHelper.Tipsshow("Not_Entered".GetLanguage(_globalVariable));
                return;
            }
            // Page 1 with int.MaxValue as page size asks for all devices at once; a missing token
            // is sent as an empty string.
            var cloudDevices = CloudPrinterHelper.GetCloudDevices(1, int.MaxValue, AuthorizeHelper.CloudToken ?? "");
            // Either field matching rejects the entry, so a new serial with a name already in use
            // is refused too.
            if (cloudDevices != null && cloudDevices.Any(r => r.equipment_sn == EquipmentSn || r.name == Name))
            {
                Adding = false;
                _publicHelper.Tipsshow("Printer_Already_Exists".GetLanguage(_globalVariable));
                return;
            }
            if (cloudDevices != null && cloudDevices.Any(r => r.equipment_sn == EquipmentSn))
            {
                Adding = false;
                _publicHelper.Tipsshow("SN_Already_Added".GetLanguage(_globalVariable));
            }
            // A login that returns no cloud token leaves the previous CloudToken in place for the
            // add call below.
            var info = await AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token);
            if (info?.cloud_token != null)
            {
                AuthorizeHelper.CloudToken = info.cloud_token;
            }
            var rs = CloudPrinterHelper.AddDeviceInterfaces(
                [
                    new CloudPrinterHelper.AddDeviceInterfacesItems()
                    {
                        name = Name,
                        equipment_secret = EquipmentSecret??"",
                        equipment_sn = EquipmentSn
                    }
                ],
                AuthorizeHelper.CloudToken!);
            // Any non-null result is treated as the error text and appended after a colon to the
            // failure tip.
            if (rs == null)
            {
                _publicHelper.Tipsshow("Add_Success".GetLanguage(_globalVariable));
                // The view switches back before the added-cloud-printer check is awaited.
                await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
                await _globalEvent.Exec_AddCloudPrinterCompleteCheck();
            }
            else
            {
                _publicHelper.Tipsshow("Add_Fail".GetLanguage(_globalVariable) + ":" + rs);
            }
            Adding = false;
        }

        [RelayCommand]
        public async Task Cancel()
        {
            await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
        }

        [RelayCommand]
        public async Task ShowHelpDialog()
        {
            // GetRequiredService throws if HelpDeviceInfoViewModel is not registered in the host's
            // services.
            var vm = App.Host!.Services.GetRequiredService<HelpDeviceInfoViewModel>();
            await _globalEvent.Exec_ViewSwitch(vm, "AutoInstallViewModel");
        }
    }
}
