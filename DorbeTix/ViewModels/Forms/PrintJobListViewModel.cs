using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;
using DorbeTix.ViewModels.Pages;
using System.Collections.ObjectModel;

namespace DorbeTix.ViewModels.Forms
{
    /// <summary>
    /// The print queue of one installed printer (shown over the printer list): its jobs, pausing and resuming the
    /// queue, clearing it and cancelling one job. The queue is read again when shown and after each action.
    /// </summary>
    public partial class PrintJobListViewModel : ViewModelBase
    {
        private readonly PrinterHelper _printerHelper;
        private readonly IGlobalEvent _globalEvent;
        private readonly LogHelper _logHelper;
        // The local list names the queue in DriverName, the network list in Model.
        private readonly string _printerName;
        private int _printJobCount;
        private bool _isPauseTask = true;

        public int PrintJobCount
        {
            get => _printJobCount;
            set => SetProperty(ref _printJobCount, value);
        }

        /// <summary>
        /// True while the queue runs, so the toggle offers PrintJob_Pause; false while it is paused (PrintJob_Resume).
        /// </summary>
        public bool IsPauseTask
        {
            get => _isPauseTask;
            set => SetProperty(ref _isPauseTask, value);
        }

        public ObservableCollection<PrintTaskSingleViewModel> PrintTaskList { get; set; } = new ObservableCollection<PrintTaskSingleViewModel>();

        public PrintJobListViewModel(PrinterManagementSingleViewModel printer, PrinterHelper printerHelper, IGlobalEvent globalEvent, LogHelper logHelper)
        {
            _printerHelper = printerHelper;
            _globalEvent = globalEvent;
            _logHelper = logHelper;
            _printerName = printer.DriverName ?? printer.Model;
            _logHelper.Init(Path.Combine("", "Logs/PrintJobList"), "PrintJobListViewModel", ".log");
        }

        public override void InitBinding()
        {
            LoadJobs();
        }

        private void LoadJobs()
        {
            try
            {
                PrintTaskList.Clear();
                _printerHelper.GetPrintJobs(_printerName).ForEach(PrintTaskList.Add);
                PrintJobCount = PrintTaskList.Count;
                IsPauseTask = !_printerHelper.IsPrinterPaused(_printerName);
            }
            catch (Exception ex)
            {
                _logHelper.WriteError(nameof(PrintJobListViewModel), ex);
            }
        }

        /// <summary>
        /// Pauses the running queue or resumes the paused one.
        /// </summary>
        [RelayCommand]
        public void PrintTaskPauseOrResume()
        {
            try
            {
                _printerHelper.PausePrinter(_printerName, !_printerHelper.IsPrinterPaused(_printerName));
            }
            catch (Exception ex)
            {
                _logHelper.WriteError(nameof(PrintJobListViewModel), ex);
            }
            LoadJobs();
        }

        [RelayCommand]
        public void ClearTask()
        {
            try
            {
                _printerHelper.CancelAllJobs(_printerName);
            }
            catch (Exception ex)
            {
                _logHelper.WriteError(nameof(PrintJobListViewModel), ex);
            }
            LoadJobs();
        }

        [RelayCommand]
        public void PrintTaskCancel(PrintTaskSingleViewModel task)
        {
            try
            {
                _printerHelper.CancelPrintJob(_printerName, task.JobId);
            }
            catch (Exception ex)
            {
                _logHelper.WriteError(nameof(PrintJobListViewModel), ex);
            }
            LoadJobs();
        }

        [RelayCommand]
        public async Task Cancel()
        {
            await _globalEvent.Exec_ViewSwitch(null, nameof(AutoInstallViewModel));
        }
    }
}
