using DorbeTix.Helpers.Lib.Win;

namespace DorbeTix.Helpers
{
    /// <summary>
    /// The plugged printers as "Name,SN,USB|" records, read through the native list of USBSDKHelpers.
    /// </summary>
    public class DALNERIXPrinter
    {
        public static int GetUsbDescList(byte[] buffer, int length)
        {
            return new USBSDKHelpers().GetUsbDescList(buffer, length);
        }
    }
}
