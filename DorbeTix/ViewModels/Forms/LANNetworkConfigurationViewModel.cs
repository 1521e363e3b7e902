/*
 * SearchPrinter fills ETHDevices from a UDP search run off the UI thread. NextStep copies the
 * picked device's settings into four editable strings and switches the form to its editing state.
 * Confirm writes those strings to the device and returns to the AutoInstallViewModel view only on
 * full success. IsSearching, HasSearchResult and IsConfiguring decide which part of the form
 * shows.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace DorbeTix.ViewModels.Forms
{
    /// <summary>
    /// LAN settings form: lists the printers the LAN search finds; for the one picked, the user edits
    /// IP, subnet mask, gateway and port, and confirming sends them to the printer with setkey over
    /// TCP, checking each status the printer answers.
    /// </summary>
    public partial class LANNetworkConfigurationViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        private readonly LogHelper _logHelper;
        private readonly PublicHelper _publicHelper;

        /// <summary>
        /// Rebuilt on each search. Rows hold what the printer reported, and editing the form never
        /// writes back to them.
        /// </summary>
        public ObservableCollection<NetworkConfigSingleViewModel> ETHDevices { get; set; } = new ObservableCollection<NetworkConfigSingleViewModel>();

        private NetworkConfigSingleViewModel _ethDevicesSelected;
        public NetworkConfigSingleViewModel ETHDevicesSelected { get => _ethDevicesSelected; set => SetProperty(ref _ethDevicesSelected, value); }

        private bool _isSearching;
        public bool IsSearching { get => _isSearching; set => SetProperty(ref _isSearching, value); }

        private bool _hasSearchResult;
        public bool HasSearchResult { get => _hasSearchResult; set => SetProperty(ref _hasSearchResult, value); }

        private bool _isConfiguring;
        public bool IsConfiguring { get => _isConfiguring; set => SetProperty(ref _isConfiguring, value); }

        private string _ipAddress;
        public string IpAddress { get => _ipAddress; set => SetProperty(ref _ipAddress, value); }

        private string _subnetMask;
        public string SubnetMask { get => _subnetMask; set => SetProperty(ref _subnetMask, value); }

        private string _gateway;
        public string Gateway { get => _gateway; set => SetProperty(ref _gateway, value); }

        private string _port;
        public string Port { get => _port; set => SetProperty(ref _port, value); }

        public LANNetworkConfigurationViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable, LogHelper logHelper, PublicHelper publicHelper)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _logHelper = logHelper;
            _publicHelper = publicHelper;
            // Path.Combine with an empty first part leaves "Logs/LANNetworkConfiguration" as
            // given, a path relative to the working directory.
            _logHelper.Init(Path.Combine("", "Logs/LANNetworkConfiguration"), "LANNetworkConfigurationViewModel", ".log");
        }

        /// <summary>
        /// Each time the form is shown it starts at the list with a new search.
        /// </summary>
        public override void InitBinding()
        {
            // Reset first, so returning to the form always shows the device list, even while a
            // search is already running.
            IsConfiguring = false;
            if (!IsSearching)
            {
                // Started without awaiting; SearchPrinter catches its own exceptions.
                _ = SearchPrinter();
            }
        }

        public async Task SearchPrinter()
        {
            IsSearching = true;
            // Kept true while searching, so the empty-result state does not show before the search
            // ends.
            HasSearchResult = true;
            ETHDevices.Clear();
            try
            {
                // MODEL and IP are read with the indexer and throw when a reply lacks them; the
                // catch then ends the loop, keeping rows already added. SN, MASK and GATEWAY
                // become null when absent, and PORT becomes "9100".
                foreach (Dictionary<string, string> printer in await Task.Run(() => UDPPrinterSearchService.Search()))
                {
                    ETHDevices.Add(new NetworkConfigSingleViewModel
                    {
                        Model = printer["MODEL"],
                        Sn = printer.GetValueOrDefault("SN"),
                        Ip = printer["IP"],
                        SubnetMask = printer.GetValueOrDefault("MASK"),
                        Gateway = printer.GetValueOrDefault("GATEWAY"),
                        Port = printer.GetValueOrDefault("PORT", "9100")
                    });
                }
            }
            catch (Exception ce)
            {
                _logHelper.WriteDebug("LANNetworkConfigurationViewModel", "SearchPrinter " + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            // Also reached after the catch, so a failed search still ends with searching off and
            // shows the empty state when no row was added.
            HasSearchResult = ETHDevices.Count > 0;
            IsSearching = false;
        }

        [RelayCommand]
        public void NextStep(NetworkConfigSingleViewModel device)
        {
            // A null parameter leaves the form on the list.
            if (device == null)
                return;
            // Copies, so the edit fields start from what the device reported.
            IpAddress = device.Ip;
            SubnetMask = device.SubnetMask;
            Gateway = device.Gateway;
            Port = device.Port;
            IsConfiguring = true;
        }

        [RelayCommand]
        public void PreviousStep()
        {
            IsConfiguring = false;
        }

        /// <summary>
        /// Sends IP, mask, gateway and port (as text) to the printer at its present address, one setkey
        /// each, and stops at the first the printer does not accept.
        /// </summary>
        [RelayCommand]
        public async Task Confirm()
        {
            // Acts on ETHDevicesSelected, not on the device given to NextStep. Nothing happens
            // when no row is selected.
            NetworkConfigSingleViewModel device = ETHDevicesSelected;
            if (device == null)
                return;
            (ushort key, string value)[] settings =
            {
                (CommonCommand.ParaKey_ipaddr, IpAddress),
                (CommonCommand.ParaKey_subnetmask, SubnetMask),
                (CommonCommand.ParaKey_gateway, Gateway),
                (CommonCommand.ParaKey_tcpserver_port, Port)
            };
            // The connection goes to the row's reported IP and port, not to the edited ones, and
            // the four settings are written in a fixed order starting with the address.
            string result = await Task.Run(() =>
            {
                PrinterHandle printerHandle = new PrinterHandle();
                try
                {
                    // The connection string has the form "TCP,<ip>,<port>".
                    PrinterObject po = PrinterObject.CreatePrinterObject("TCP," + device.Ip + "," + device.Port);
                    printerHandle.SetPrinter(po);
                    // When the connection did not open, nothing is sent.
                    if (!po.IsOpen)
                        return "Device_Response_Failed";
                    foreach ((ushort key, string value) in settings)
                    {
                        // Each value is trimmed and sent as ASCII bytes; a null field is sent as
                        // empty.
                        printerHandle.WriteData(CommonCommand.GetCommand_SetKey(0, key, Encoding.ASCII.GetBytes((value ?? "").Trim())));
                        // Waits 100 ms so the printer can answer before the reply is read.
                        Thread.Sleep(100);
                        byte[] reply = printerHandle.ReadData();
                        SetKeyStatusEnum status = CommonCommand.CheckSetKeyStatus(key, reply);
                        _logHelper.WriteDebug("LANNetworkConfigurationViewModel", "setkey 0x" + key.ToString("X4") + " " + value + ": " + status + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        // An empty reply counts as no response; any other non-Success reply counts
                        // as a rejected setting. Settings written before it stay written, and
                        // later ones are not sent.
                        if (status != SetKeyStatusEnum.Success)
                            return reply.Length == 0 ? "Device_Response_Failed" : "Submit_Fail";
                    }
                    return "Submit_Success";
                }
                catch (Exception ce)
                {
                    _logHelper.WriteDebug("LANNetworkConfigurationViewModel", "Confirm " + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    return "Device_Response_Failed";
                }
                finally
                {
                    // Runs on every return path, including the early ones and the catch.
                    printerHandle.Dispose();
                }
            });
            // The result string also serves as the language key of the message shown.
            _publicHelper.Tipsshow(result.GetLanguage(_globalVariable));
            // Only full success leaves the form; on failure the user stays with the edited values
            // and can retry.
            if (result == "Submit_Success")
            {
                await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
            }
        }

        [RelayCommand]
        public async Task Cancel()
        {
            await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
        }
    }
}
