using DorbeTix.ViewModels.Controls;

namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds.
    public class LocalPrinter
    {
        public static List<PrinterManagementSingleViewModel> GetLocalPrinters() => new();
        /// <summary>
        /// Installed printers on a Standard TCP/IP port: Model = the printer (queue) name, IP = the port's
        /// host address (WMI Win32_Printer joined to Win32_TCPIPPrinterPort by port name).
        /// </summary>
        public static List<PrinterManagementSingleViewModel> GetLocalETHPrinters()
        {
            Dictionary<string, string> ports = new Dictionary<string, string>();
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT Name, HostAddress FROM Win32_TCPIPPrinterPort"))
                foreach (System.Management.ManagementBaseObject port in searcher.Get())
                    ports[port["Name"]?.ToString() ?? ""] = port["HostAddress"]?.ToString() ?? "";
            List<PrinterManagementSingleViewModel> printers = new List<PrinterManagementSingleViewModel>();
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT Name, DriverName, PortName FROM Win32_Printer"))
                foreach (System.Management.ManagementBaseObject printer in searcher.Get())
                    if (ports.TryGetValue(printer["PortName"]?.ToString() ?? "", out string ip))
                        printers.Add(new PrinterManagementSingleViewModel { Model = printer["Name"]?.ToString(), DriverName = printer["DriverName"]?.ToString(), COM = printer["PortName"]?.ToString(), IP = ip });
            return printers;
        }
    }
}
