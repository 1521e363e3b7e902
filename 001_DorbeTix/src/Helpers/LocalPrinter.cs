using DorbeTix.ViewModels.Controls;

namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds.
    public class LocalPrinter
    {
        public static List<PrinterManagementSingleViewModel> GetLocalPrinters() => new();
        public static List<PrinterManagementSingleViewModel> GetLocalETHPrinters() => new();
    }
}
