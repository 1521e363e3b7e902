/*
 * Lists the user's cloud printers and prepares local drivers for them. Construction captures the
 * UI synchronization context and registers RefreshList with the global event hub. In the
 * background it starts a first refresh and a check that runs an install script when a Windows
 * service is not running. RefreshList renews the cloud token, fetches the devices and rebuilds
 * PrinterManagements on the UI thread. It then passes the same view models to
 * CloudDrivenDownloadAsync, which installs drivers for models not yet present locally, at most
 * four at a time, and removes a driver again when writing its serial to the registry fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Helpers.HttpHelpers;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace DorbeTix.ViewModels.Pages
{
    public partial class AddCloudPrinterViewModel : ViewModelBase
    {
        /// <summary>
        /// Characters refused in a serial number, because the serial is placed inside quotes on a
        /// cmd.exe command line: a quote would end the quoted text, &amp; | &lt; &gt; ^ are cmd
        /// operators or escapes, % expands variables, and a line break would split the command.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' };

        private readonly IGlobalEvent _globalEvent;
        private readonly GlobalVariable _globalVariable;
        private readonly PublicHelper _publicHelper;
        private readonly HttpDown _httpDown;
        private ViewModelBase _addCloudPrinterContent;
        public ViewModelBase AddCloudPrinterContent
        {
            get => _addCloudPrinterContent;
            set => SetProperty(ref _addCloudPrinterContent, value);
        }

        public ObservableCollection<CloudPrinterSingleViewModel> PrinterManagements { get; set; } =
            new();

        /// <summary>
        /// Background work posts collection changes and tips through this context. It is null when
        /// the constructing thread had no context, and updates then run on whatever thread is
        /// current.
        /// </summary>
        private readonly SynchronizationContext _syncContext;

        public AddCloudPrinterViewModel(IGlobalEvent globalEvent, GlobalVariable globalVariable,
            PublicHelper publicHelper, HttpDown httpDown)
        {
            _globalEvent = globalEvent;
            _globalVariable = globalVariable;
            _publicHelper = publicHelper;
            _httpDown = httpDown;

            _syncContext = SynchronizationContext.Current;

            _globalEvent.Bind_AddCloudPrinterCompleteCheckCalk(RefreshList, true);
            // Both startup jobs run on the thread pool without being awaited, so the constructor
            // returns at once and their exceptions are not observed here.
            Task.Run(async () => { await RefreshList(); });
            Task.Run(async () =>
            {
                // IsServiceRunning reports false both when the service is stopped and when it is
                // not installed, so the script runs in either case.
                if (!await IsServiceRunning())
                {
                    ExecuteBatSilently("CloudDriven\\Service\\install_service_silent.vbs");
                }
            });
        }

        public async Task RefreshList()
        {
            // Yielding first gives control back to the caller before the login and device requests
            // run.
            await Task.Delay(1);
            // When login yields no cloud token, the previously stored CloudToken is kept and used
            // below; if none was ever stored, an empty string is sent.
            var token = (await
                AuthorizeHelper.AuthorizedLoginAsync(SignInPublic.userId, SignInPublic.token))?.cloud_token;
            if (token != null)
            {
                AuthorizeHelper.CloudToken = token;
            }

            var lists = await
                Task.Run(() => CloudPrinterHelper.GetCloudDevices(1,
                    int.MaxValue,
                    AuthorizeHelper.CloudToken ?? ""));
            var vmList = new List<CloudPrinterSingleViewModel>();
            if (lists != null && lists.Count > 0)
            {
                foreach (var list in lists!)
                {
                    vmList.Add(new CloudPrinterSingleViewModel(_globalEvent, _globalVariable, _publicHelper,
                        _httpDown)
                    {
                        Model = list.model_name,
                        CustomName = list.name,
                        Status = list.status,
                        StatusName = list.status_name,
                        UserId = list.user_id,
                        Id = list.id,
                        SN = list.equipment_sn,
                        BindTime = list.create_time,
                        FlowExpireTime = list.flow_expire_time,
                        Iccid = list.iccid,
                        Imei = list.imei,
                        LastOnlineTime = list.last_online_time,
                        SimStatus = list.sim_status,
                        NetworkType = list.network_type,
                        SimStatusName = list.sim_status_name,
                        SurplusFlow = list.surplus_flow,
                        Command = list.command
                    });
                }
            }

            if (_syncContext != null)
            {
                // ObservableCollection notifications must reach the UI on its own thread, so the
                // clear-and-refill is posted there. Post returns immediately, so the refill may
                // finish after RefreshList has returned.
                _syncContext.Post(_ =>
                {
                    PrinterManagements.Clear();
                    foreach (var vm in vmList)
                    {
                        PrinterManagements.Add(vm);
                    }
                }, null);
            }
            else
            {
                PrinterManagements.Clear();
                foreach (var vm in vmList)
                {
                    PrinterManagements.Add(vm);
                }
            }

            // Installation is not awaited, so RefreshList completes while drivers are still
            // installing. It receives vmList rather than the bound collection, so later UI changes
            // do not affect it.
            Task.Run(async () => { await CloudDrivenDownloadAsync(vmList); });
        }

        private async Task CloudDrivenDownloadAsync(IEnumerable<CloudPrinterSingleViewModel>? cloudPrinters,
            int maxConcurrency = 4)
        {
            if (cloudPrinters == null) return;
            // Driver names of local printers whose COM value contains the cloud marker count as
            // already installed. The set is not updated inside the loop, so two devices of the
            // same missing model each get their own install.
            var installedModels = new HashSet<string>(
                LocalPrinter.GetLocalPrinters()
                    .Where(p => !string.IsNullOrEmpty(p.DriverName) && p.COM != null && p.COM.Contains("DALNERIX Cloud"))
                    .Select(p => p.DriverName)
                    .Distinct()
            );
            var semaphore = new SemaphoreSlim(maxConcurrency);
            var tasks = new List<Task>();
            foreach (var cloudPrinter in cloudPrinters)
            {
                if (string.IsNullOrEmpty(cloudPrinter.Model) || installedModels.Contains(cloudPrinter.Model))
                    continue;
                // Waiting before Task.Run caps running installs at maxConcurrency. With six
                // devices to install and the default of 4, the fifth waits here until one of the
                // first four releases its slot.
                await semaphore.WaitAsync().ConfigureAwait(false);
                var task = Task.Run(async () =>
                {
                    try
                    {
                        await DownloadAndInstallDriverAsync(cloudPrinter.SN, cloudPrinter.Command).ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Released in finally, so a failed install, whose exception the empty
                        // catch swallows, still frees its slot.
                        semaphore.Release();
                    }
                });
                tasks.Add(task);
            }

            try
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            finally
            {
                // Disposed only after every task has finished, since each task still calls
                // Release.
                semaphore.Dispose();
            }
        }

        private async Task DownloadAndInstallDriverAsync(string newSNValue, string Command)
        {
            var projectRoot = AppDomain.CurrentDomain.BaseDirectory;
            var vbsPath = Path.Combine(projectRoot, "CloudDriven\\Driver");
            await _httpDown.RunDriverSetupAsAdminAsync(vbsPath, newSNValue, newSNValue, "127.0.0.1", "9119");
            // If the registry write is refused or fails, the driver that was just set up is
            // removed again and a localized tip is shown, on the UI thread when a context was
            // captured.
            if (!ExecuteRegCommandAsAdmin(newSNValue, Command, SignInPublic.userId))
            {
                await _httpDown.UninstallDriverAsAdminAsync(vbsPath, newSNValue);
                if (_syncContext != null)
                {
                    _syncContext.Post(_ =>
                    {
                        _ = _publicHelper.Tipsshow("Unbind_and_reinstall_cloud_drive".GetLanguage(_globalVariable));
                    }, null);
                }
                else
                {
                    _publicHelper.Tipsshow("Unbind_and_reinstall_cloud_drive".GetLanguage(_globalVariable));
                }
            }
        }

        public static bool ExecuteRegCommandAsAdmin(string newSNValue, string keyValue, string userIdValue)
        {
            try
            {
                // A serial containing any UnsafeCommandChars character is rejected before the
                // command is built, so it cannot break out of the quoted key path or value.
                if (newSNValue != null && newSNValue.IndexOfAny(UnsafeCommandChars) >= 0)
                {
                    return false;
                }

                // Stores the serial as the SN string value under the PrinterDriverData key of the
                // printer named after that serial; /f overwrites an existing value without
                // prompting.
                var command =
                    $"/c reg add \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers\\{newSNValue}\\PrinterDriverData\" /v SN /t REG_SZ /d \"{newSNValue}\" /f";
                var success = RunRegCommand(command);
                if (!success)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool RunRegCommand(string command)
        {
            try
            {
                // The runas verb takes effect only when UseShellExecute is true, so output cannot
                // be redirected and the result comes only from the exit code.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = command,
                    Verb = OperatingSystem.IsWindows() ? "runas" : "",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using var process = Process.Start(startInfo);
                process.WaitForExit();
                // reg exits with 0 on success. A declined elevation prompt throws, and a null
                // process fails on the next call; the catch turns either case into false.
                return process.ExitCode == 0;
            }
            catch
            {
                return false;
            }
        }

        public override void InitBinding()
        {
            base.InitBinding();
        }

        [RelayCommand]
        public async Task AddPrinter()
        {
            // The input view model is resolved from the app's service container on each call and
            // then shown through the global event's view switch.
            var viewModel = App.Host.Services.GetRequiredService<InputCloudPrinterInfoViewModel>();
            await _globalEvent.Exec_ViewSwitch(viewModel, nameof(AutoInstallViewModel));
        }

        private async Task<bool> IsServiceRunning()
        {
            try
            {
                // Reading Status throws InvalidOperationException when no service has this name;
                // that case and any other failure count as not running.
                using var serviceController = new System.ServiceProcess.ServiceController("MelteVia");
                return serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }

        private async Task ExecuteBatSilently(string relativePath)
        {
            try
            {
                // Backslashes become the platform separator before the path is joined to the app
                // folder; if the file is missing, nothing runs.
                string fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath.Replace('\\', Path.DirectorySeparatorChar));
                if (File.Exists(fullPath))
                {
                    // Redirection requires UseShellExecute to be false. Both streams are read to
                    // the end before WaitForExit, and no console window is created.
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "wscript.exe",
                        Arguments = "\"" + fullPath + "\"",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };
                    using Process process = new Process();
                    process.StartInfo = startInfo;
                    process.Start();
                    process.StandardOutput.ReadToEnd();
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
            }
            catch
            {
            }
        }
    }
}
