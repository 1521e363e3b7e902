using DorbeTix.ViewModels.Controls;
using System.Management;

namespace DorbeTix.Helpers
{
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
        /// <summary>
        /// Installed printers on a Standard TCP/IP port: Model = the printer (queue) name, IP = the port's
        /// host address (WMI Win32_Printer joined to Win32_TCPIPPrinterPort by port name).
        /// </summary>
        public static List<PrinterManagementSingleViewModel> GetLocalETHPrinters()
        {
            Dictionary<string, string> ports = new Dictionary<string, string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, HostAddress FROM Win32_TCPIPPrinterPort"))
                foreach (ManagementBaseObject port in searcher.Get())
                    ports[port["Name"]?.ToString() ?? ""] = port["HostAddress"]?.ToString() ?? "";
            List<PrinterManagementSingleViewModel> printers = new List<PrinterManagementSingleViewModel>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, PortName FROM Win32_Printer"))
                foreach (ManagementBaseObject printer in searcher.Get())
                    if (ports.TryGetValue(printer["PortName"]?.ToString() ?? "", out string ip))
                        printers.Add(new PrinterManagementSingleViewModel { Model = printer["Name"]?.ToString(), DriverName = printer["Name"]?.ToString(), COM = printer["PortName"]?.ToString(), IP = ip });
            return printers;
        }
    }
}
