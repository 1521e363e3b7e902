using CommunityToolkit.Mvvm.Input;
using DorbeTix.Helpers;
using DorbeTix.Helpers.Extensions;
using DorbeTix.Logs;
using DorbeTix.Models;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DorbeTix.ViewModels.Pages
{
    /// <summary>
    /// General print diagnosis: the user picks a printer (an installed one, or one plugged by USB
    /// without its driver) and the steps check in order that it is connected, that its driver is
    /// installed, that it answers the model query and that its queue holds no stuck job. The first
    /// failed step ends the run; the steps after it stay at Wait.
    /// </summary>
    public partial class GeneralPrintDiagnosisViewModel : ViewModelBase
    {
        private readonly GlobalVariable _globalVariable;
        private readonly LogHelper _logHelper;
        private readonly PrinterHelper _printerHelper;
        private readonly PublicHelper _publicHelper;
        private ObservableCollection<PrinterManagementSingleViewModel> _printers = new();
        private PrinterManagementSingleViewModel? _selectedPrinter;
        private ObservableCollection<DiagnosisStepModel> _steps = new();
        private bool _isRunning;

        public ObservableCollection<PrinterManagementSingleViewModel> Printers { get => _printers; set => SetProperty(ref _printers, value); }

        public PrinterManagementSingleViewModel? SelectedPrinter { get => _selectedPrinter; set => SetProperty(ref _selectedPrinter, value); }

        public ObservableCollection<DiagnosisStepModel> Steps { get => _steps; set => SetProperty(ref _steps, value); }

        public bool IsRunning { get => _isRunning; set => SetProperty(ref _isRunning, value); }

        public GeneralPrintDiagnosisViewModel(GlobalVariable globalVariable, LogHelper logHelper, PrinterHelper printerHelper, PublicHelper publicHelper)
        {
            _globalVariable = globalVariable;
            _logHelper = logHelper;
            _printerHelper = printerHelper;
            _publicHelper = publicHelper;
            _logHelper.Init(Path.Combine("", "Logs/PrintDiagnosis"), "GeneralPrintDiagnosisViewModel", ".log");
        }

        /// <summary>
        /// Each time the page is shown the printers are read again; the picked one stays picked.
        /// </summary>
        public override void InitBinding()
        {
            _ = LoadPrinters();
        }

        private async Task LoadPrinters()
        {
            List<PrinterManagementSingleViewModel> printers = await Task.Run(FindPrinters);
            string? picked = SelectedPrinter?.Model;
            Printers = new ObservableCollection<PrinterManagementSingleViewModel>(printers);
            SelectedPrinter = printers.FirstOrDefault(p => p.Model == picked) ?? printers.FirstOrDefault();
        }

        /// <summary>
        /// The installed printers (their USB port, or the address of a network one), then the plugged
        /// USB printers on a port no installed printer uses.
        /// </summary>
        private static List<PrinterManagementSingleViewModel> FindPrinters()
        {
            List<PrinterManagementSingleViewModel> printers = LocalPrinter.GetLocalPrinters()
                .Select(p => new PrinterManagementSingleViewModel { Model = p.DriverName, DriverName = p.DriverName, USB = p.USB }).ToList();
            foreach (PrinterManagementSingleViewModel eth in LocalPrinter.GetLocalETHPrinters())
            {
                PrinterManagementSingleViewModel? row = printers.FirstOrDefault(p => p.DriverName == eth.Model);
                if (row != null) row.IP = eth.IP;
                else printers.Add(new PrinterManagementSingleViewModel { Model = eth.Model, IP = eth.IP });
            }
            foreach (string[] device in DALNERIXPrinter.UsbDevices())
            {
                if (!printers.Any(p => string.Equals(p.USB, device[2], StringComparison.OrdinalIgnoreCase)))
                    printers.Add(new PrinterManagementSingleViewModel { Model = device[0], SN = device[1], USB = device[2] });
            }
            return printers;
        }

        [RelayCommand]
        private async Task StartDiagnosis()
        {
            PrinterManagementSingleViewModel? printer = SelectedPrinter;
            if (IsRunning) return;
            if (printer == null)
            {
                _publicHelper.Tipsshow("Select_Printer_To_Diagnose".GetLanguage(_globalVariable));
                return;
            }
            IsRunning = true;
            // The queue step reads the installed printer that the driver step found.
            string? queue = null;
            Steps = new ObservableCollection<DiagnosisStepModel>
            {
                new("Diagnosis_Connection".GetLanguage(_globalVariable), 1) { Exec = () => new ValueTask<StepResult>(Task.Run(() => CheckConnection(printer))) },
                new("Diagnosis_Driver".GetLanguage(_globalVariable), 2) { Exec = () => new ValueTask<StepResult>(Task.Run(() => CheckDriver(printer, out queue))) },
                new("Diagnosis_Response".GetLanguage(_globalVariable), 3) { Exec = () => new ValueTask<StepResult>(Task.Run(() => CheckResponse(printer))) },
                new("Diagnosis_Queue".GetLanguage(_globalVariable), 4) { Exec = () => new ValueTask<StepResult>(Task.Run(() => CheckQueue(queue!))) },
            };
            foreach (DiagnosisStepModel step in Steps)
            {
                step.State = DiagnosisStepStateEnum.Running;
                StepResult result;
                try
                {
                    result = await step.Exec();
                }
                catch (Exception ex)
                {
                    result = new StepResult(false, ex.Message);
                }
                _logHelper.WriteDebug("GeneralPrintDiagnosisViewModel", $"{printer.Model} {step.DisplayName}: {result.Result} {result.Msg}");
                step.Message = result.Msg;
                step.State = result.Result ? DiagnosisStepStateEnum.Passed : DiagnosisStepStateEnum.Failed;
                if (!result.Result) break;
            }
            IsRunning = false;
        }

        /// <summary>
        /// A network printer answers a TCP connect on port 9100; a USB one is in the plugged list on
        /// its port (by name when it has no port).
        /// </summary>
        private StepResult CheckConnection(PrinterManagementSingleViewModel printer)
        {
            if (printer.IP != null)
            {
                using TcpClient client = new TcpClient();
                bool connected;
                try { connected = client.ConnectAsync(printer.IP, 9100).Wait(3000) && client.Connected; }
                catch (Exception) { connected = false; }
                return connected ? new StepResult(true, printer.IP + ":9100") : new StepResult(false, "Printer_Not_Found".GetLanguage(_globalVariable));
            }
            string[]? device = DALNERIXPrinter.UsbDevices().FirstOrDefault(d => printer.USB != null
                ? string.Equals(d[2], printer.USB, StringComparison.OrdinalIgnoreCase)
                : PublicHelper.ModelMatch(d[0]) == PublicHelper.ModelMatch(printer.Model));
            return device != null ? new StepResult(true, device[2]) : new StepResult(false, "Not_Connected_USB".GetLanguage(_globalVariable));
        }

        /// <summary>
        /// An installed printer of that name, or whose driver is for the printer's model.
        /// </summary>
        private StepResult CheckDriver(PrinterManagementSingleViewModel printer, out string? queue)
        {
            queue = LocalPrinter.GetLocalPrinters().FirstOrDefault(p => p.DriverName == printer.DriverName
                || PublicHelper.DriverMatch(p.DriverName) == PublicHelper.ModelMatch(printer.Model))?.DriverName;
            return queue != null
                ? new StepResult(true, "Installed".GetLanguage(_globalVariable) + ": " + queue)
                : new StepResult(false, "Not_Installed".GetLanguage(_globalVariable));
        }

        /// <summary>
        /// The model query of CommonCommand, each command in turn until one is answered.
        /// </summary>
        private StepResult CheckResponse(PrinterManagementSingleViewModel printer)
        {
            PrinterObject printerObject = PrinterObject.CreatePrinterObject(printer.IP != null ? "TCP," + printer.IP + ",9100" : "USB");
            try
            {
                printerObject.OpenPort();
                if (printerObject.IsOpen)
                {
                    foreach (byte[] command in CommonCommand.getPrintModelCommand)
                    {
                        printerObject.WriteData(command);
                        Thread.Sleep(100);
                        string model = Encoding.ASCII.GetString(printerObject.ReadData()).Trim('\0');
                        if (!string.IsNullOrEmpty(model)) return new StepResult(true, model);
                    }
                }
            }
            finally
            {
                if (printerObject.IsOpen) printerObject.ClosePort();
                printerObject.Dispose();
            }
            return new StepResult(false, "Device_Response_Failed".GetLanguage(_globalVariable));
        }

        /// <summary>
        /// Every job still in the printer's queue counts as stuck.
        /// </summary>
        private StepResult CheckQueue(string queue)
        {
            List<PrintTaskSingleViewModel> jobs = _printerHelper.GetPrintJobs(queue);
            return jobs.Count == 0
                ? new StepResult(true, "Diagnosis_Queue_Empty".GetLanguage(_globalVariable))
                : new StepResult(false, string.Format("Diagnosis_Stuck_Jobs".GetLanguage(_globalVariable), jobs.Count,
                    jobs[0].DocumentName + " (" + ("PrintTask_" + jobs[0].StatusMessage).GetLanguage(_globalVariable) + ")"));
        }
    }
}
