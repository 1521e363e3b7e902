/*
 * Passes the caller's byte buffer and length unchanged to one native export of a bundled Windows
 * library, behind the IUSBSDKHelpers interface.
 */
using System.Runtime.InteropServices;

namespace DorbeTix.Helpers.Lib.Win
{
    public class USBSDKHelpers : IUSBSDKHelpers
    {
        private const string ImportDLL = "Lib/Win/libextend.dll";
        private const CharSet charSet = CharSet.Ansi;
        [DllImport(ImportDLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetUsbDescList", CharSet = charSet)]
        private static extern int getUsbDescList(byte[] buf, int buflen);

        /// <summary>
        /// Adds no checks; the native int result is returned as is.
        /// </summary>
        public int GetUsbDescList(byte[] buf, int buflen)
        {
            return getUsbDescList(buf, buflen);
        }
    }
}
