using System.Text;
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

        /// <summary>
        /// The plugged printers as name, serial and port, from the "Name,SN,USBnnn|" records.
        /// </summary>
        public static List<string[]> UsbDevices()
        {
            byte[] buffer = new byte[2000];
            GetUsbDescList(buffer, buffer.Length);
            return Encoding.UTF8.GetString(buffer).TrimEnd('\0').Split('|').Select(r => r.Split(',')).Where(r => r.Length >= 3).ToList();
        }
    }
}
