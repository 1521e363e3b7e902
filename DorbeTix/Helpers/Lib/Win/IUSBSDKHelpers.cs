/*
 * Declares one method taking a byte buffer and its length, returning int.
 */
namespace DorbeTix.Helpers.Lib.Win
{
    public interface IUSBSDKHelpers
    {
        int GetUsbDescList(byte[] buf, int buflen);
    }
}
