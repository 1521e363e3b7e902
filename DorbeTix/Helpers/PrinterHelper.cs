using System.Diagnostics;
using System.Management;
using DorbeTix.Models.Enums;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// The spooler's printers and print jobs through WMI (Win32_Printer, Win32_PrintJob), and the printer dialogs
    /// through printui, as PrintTestPage prints its test page.
    /// </summary>
    public class PrinterHelper
    {
        /// <summary>
        /// The name of the default printer; "" when there is none or the spooler can't be asked.
        /// </summary>
        public string DefaultPrinter()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_Printer WHERE Default = TRUE");
                return searcher.Get().Cast<ManagementObject>().Select(p => p["Name"]?.ToString()).FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Opens the printer's properties dialog (printui /p).
        /// </summary>
        public void OpenPrinterProperties(string name)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "rundll32.exe",
                Arguments = $"printui.dll,PrintUIEntry /p /n\"{name?.Replace("\"", "")}\"",
                UseShellExecute = true,
                CreateNoWindow = true,
            });
        }

        /// <summary>
        /// The jobs queued on the printer, oldest first, numbered from 1.
        /// </summary>
        public List<PrintTaskSingleViewModel> GetPrintJobs(string printer)
        {
            using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
            return searcher.Get().Cast<ManagementObject>()
                .Where(j => j["Name"].ToString().StartsWith(printer + ", ", StringComparison.OrdinalIgnoreCase))
                .OrderBy(j => Convert.ToInt32(j["JobId"]))
                .Select((j, i) => new PrintTaskSingleViewModel
                {
                    Id = i + 1,
                    JobId = Convert.ToInt32(j["JobId"]),
                    DocumentName = j["Document"]?.ToString(),
                    UserName = j["Owner"]?.ToString(),
                    StatusMessage = JobStatus(Convert.ToUInt32(j["StatusMask"])),
                    Pages = Convert.ToInt32(j["TotalPages"]),
                    PagesPrinted = Convert.ToInt32(j["PagesPrinted"]),
                    Size = Convert.ToInt32(j["Size"]),
                    SubmitTime = ManagementDateTimeConverter.ToDateTime(j["TimeSubmitted"].ToString()),
                }).ToList();
        }

        /// <summary>
        /// Win32_PrintJob StatusMask bits: 1 paused, 2/32/64/1024 error, offline, paper out, user intervention,
        /// 4/256 deleting or deleted, 16 printing; anything else is waiting.
        /// </summary>
        private static PrintTaskStatusEnum JobStatus(uint mask)
        {
            if ((mask & (2 | 32 | 64 | 1024)) != 0) return PrintTaskStatusEnum.Error;
            if ((mask & (4 | 256)) != 0) return PrintTaskStatusEnum.Deleting;
            if ((mask & 1) != 0) return PrintTaskStatusEnum.Paused;
            if ((mask & 16) != 0) return PrintTaskStatusEnum.Printing;
            return PrintTaskStatusEnum.Waiting;
        }

        /// <summary>
        /// Whether the printer's queue is paused (PrinterStatus 1).
        /// </summary>
        public bool IsPrinterPaused(string printer)
        {
            return Convert.ToInt32(Printer(printer)["PrinterStatus"]) == 1;
        }

        /// <summary>
        /// Pauses or resumes the printer's queue; true when WMI answers 0.
        /// </summary>
        public bool PausePrinter(string printer, bool pause)
        {
            return Convert.ToUInt32(Printer(printer).InvokeMethod(pause ? "Pause" : "Resume", null)) == 0;
        }

        /// <summary>
        /// Cancels every job of the printer.
        /// </summary>
        public bool CancelAllJobs(string printer)
        {
            return Convert.ToUInt32(Printer(printer).InvokeMethod("CancelAllJobs", null)) == 0;
        }

        /// <summary>
        /// Cancels one job of the printer.
        /// </summary>
        public void CancelPrintJob(string printer, int jobId)
        {
            new ManagementObject($"Win32_PrintJob.Name='{Escape(printer)}, {jobId}'").Delete();
        }

        private static ManagementObject Printer(string printer) => new ManagementObject($"Win32_Printer.DeviceID='{Escape(printer)}'");

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("'", "\\'");
    }
}
