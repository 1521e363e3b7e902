using DorbeTix.Helpers;
using DorbeTix.Logs;
using DorbeTix.ViewModels.Controls;

namespace DorbeTix.ViewModels.Forms
{
    // PENDING(local printers): skeleton so the app builds.
    public partial class PrintJobListViewModel : ViewModelBase
    {
        public PrintJobListViewModel(PrinterManagementSingleViewModel printer, PrinterHelper printerHelper, IGlobalEvent globalEvent, LogHelper logHelper)
        {
        }
    }
}
