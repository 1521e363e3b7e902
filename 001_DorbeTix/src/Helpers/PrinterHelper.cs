namespace DorbeTix.Helpers
{
    // PENDING(local printers): skeleton so the app builds.
    public class PrinterHelper
    {
        public string DefaultPrinter() => "";
        public void OpenPrinterProperties(string name) => throw new NotImplementedException();
    }
}
