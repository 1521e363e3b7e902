using DorbeTix.ViewModels.Controls;
using System.Management;

namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds.
    public class LocalPrinter
    {
        /// <summary>
        /// The printers of the spooler (WMI Win32_Printer): DriverName is the printer's name, which the driver
        /// installers give from the driver and which printui, the job calls and UnInstallDriver take; USB or COM is its
        /// port when that is a USBnnn or COMn port (null otherwise, e.g. TCP/IP ports).
        /// </summary>
        public static List<PrinterManagementSingleViewModel> GetLocalPrinters()
        {
            var printers = new List<PrinterManagementSingleViewModel>();
            using (var searcher = new ManagementObjectSearcher("SELECT Name, PortName FROM Win32_Printer"))
            {
                foreach (ManagementObject printer in searcher.Get())
                {
                    string port = printer["PortName"]?.ToString() ?? "";
                    printers.Add(new PrinterManagementSingleViewModel
                    {
                        DriverName = printer["Name"]?.ToString(),
                        USB = port.StartsWith("USB", StringComparison.OrdinalIgnoreCase) ? port : null,
                        COM = port.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ? port : null,
                    });
                }
            }
            return printers;
        }
        public static List<PrinterManagementSingleViewModel> GetLocalETHPrinters() => new();
    }
}
