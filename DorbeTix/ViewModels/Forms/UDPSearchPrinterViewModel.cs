/*
 * SearchPrinter runs the LAN search off the UI thread. It then marks each found printer as
 * installed when a local network printer already has the same model and IP. DownloadInstall reuses
 * HandAddPrinterViewModel's Confirm with a row's IP and port, then re-reads the local printers to
 * set the row's status. The other commands only switch views through IGlobalEvent.
 */
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Logs;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.IO;

namespace DorbeTix.ViewModels.Forms
{
    /// <summary>
    /// LAN driver install form: searches the LAN for printers (UDPPrinterSearchService), lists them,
    /// installs the network driver of the one picked, or hands over to adding a printer by hand.
    /// </summary>
    public partial class UDPSearchPrinterViewModel : ViewModelBase
    {
        private readonly IGlobalEvent _globalEvent;
        private readonly LogHelper _logHelper;

        public ObservableCollection<ETHDriverSingleViewModel> ETHDrivers { get; set; } = new ObservableCollection<ETHDriverSingleViewModel>();

        private bool _isSearching;
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                SetProperty(ref _isSearching, value);
                // IsSearchingBluetooth is computed from IsSearching, so its change must be raised
                // here for the animation to follow.
                OnPropertyChanged(nameof(IsSearchingBluetooth));
            }
        }

        /// <summary>
        /// The name the form's loading animation binds to.
        /// </summary>
        public bool IsSearchingBluetooth => IsSearching;

        private bool _hasSearchResult;
        public bool HasSearchResult
        {
            get => _hasSearchResult;
            set => SetProperty(ref _hasSearchResult, value);
        }

        public UDPSearchPrinterViewModel(IGlobalEvent globalEvent, LogHelper logHelper)
        {
            _globalEvent = globalEvent;
            _logHelper = logHelper;
            _logHelper.Init(Path.Combine("", "Logs/UDPSearchPrinter"), "UDPSearchPrinterViewModel", ".log");
        }

        /// <summary>
        /// Each time the form is shown a new search starts, unless one is running.
        /// </summary>
        public override void InitBinding()
        {
            // Avoids starting a second search while one runs; the call is not awaited and catches
            // its own exceptions.
            if (!IsSearching)
            {
                _ = SearchPrinter();
            }
        }

        [RelayCommand]
        public async Task SearchPrinter()
        {
            IsSearching = true;
            ETHDrivers.Clear();
            try
            {
                List<Dictionary<string, string>> printers = await Task.Run(() => UDPPrinterSearchService.Search());
                // Read once per search, after the LAN search has returned.
                List<PrinterManagementSingleViewModel> installed = LocalPrinter.GetLocalETHPrinters();
                foreach (Dictionary<string, string> printer in printers)
                {
                    // A reply missing MODEL or IP throws from the indexer, and the catch ends the
                    // loop. PORT defaults to "9100", and model and IP must match exactly, so the
                    // same model at another IP counts as not installed.
                    ETHDrivers.Add(new ETHDriverSingleViewModel
                    {
                        Model = printer["MODEL"],
                        IP = printer["IP"],
                        Port = printer.GetValueOrDefault("PORT", "9100"),
                        InstallStatus = installed.Any(p => p.Model == printer["MODEL"] && p.IP == printer["IP"]) ? InstallStatusEnum.Installed : InstallStatusEnum.NotInstalled
                    });
                }
            }
            catch (Exception ce)
            {
                _logHelper.WriteDebug("UDPSearchPrinterViewModel", "SearchPrinter " + ce.Message + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            // Also reached after the catch, so searching always ends and the empty state shows
            // when nothing was added.
            HasSearchResult = ETHDrivers.Count > 0;
            IsSearching = false;
        }

        /// <summary>
        /// Installs the row's network driver the way adding it by hand does, with the row's IP and port.
        /// </summary>
        [RelayCommand]
        public async Task DownloadInstall(ETHDriverSingleViewModel ethDriver)
        {
            // Ignores a null row and a row already installing, so a second click does not start a
            // second install.
            if (ethDriver == null || ethDriver.InstallStatus == InstallStatusEnum.Installing)
                return;
            ethDriver.InstallStatus = InstallStatusEnum.Installing;
            // IP and port are set on the instance the container returns, and Confirm then installs
            // with them.
            HandAddPrinterViewModel handAddPrinter = App.Host.Services.GetRequiredService<HandAddPrinterViewModel>();
            handAddPrinter.IpAddress = ethDriver.IP;
            handAddPrinter.Port = ethDriver.Port;
            await handAddPrinter.Confirm();
            // The status comes from looking again at the local printers, comparing models with
            // underscores removed, so "AB_1" matches "AB1". If none matches, the row returns to
            // NotInstalled.
            ethDriver.InstallStatus = LocalPrinter.GetLocalETHPrinters().Any(p => p.IP == ethDriver.IP && p.Model.Replace("_", "") == ethDriver.Model.Replace("_", ""))
                ? InstallStatusEnum.Installed : InstallStatusEnum.NotInstalled;
        }

        [RelayCommand]
        public async Task HandAddPrinter()
        {
            HandAddPrinterViewModel handAddPrinter = App.Host.Services.GetRequiredService<HandAddPrinterViewModel>();
            // Switches to the hand-add form, passing the "AutoInstallViewModel" name.
            await _globalEvent.Exec_ViewSwitch(handAddPrinter, "AutoInstallViewModel");
        }

        [RelayCommand]
        public async Task Cancel()
        {
            await _globalEvent.Exec_ViewSwitch(null, "AutoInstallViewModel");
        }
    }
}
