using DorbeTix.ViewModels.Controls;

namespace DorbeTix.Helpers
{
    // PENDING(bluetooth): skeleton so the app builds.
    public class BluetoothHelperEx
    {
        public Task<List<BluetoothDriverSingleViewModel>> GetBluetoothDevice() => throw new NotImplementedException();
        public string GetBluetoothDeviecMac(string name) => throw new NotImplementedException();
        public string GetBluetoothDeviecCOMInfo(string name, string password) => throw new NotImplementedException();
    }

    // PENDING(bluetooth)
    public class BTHelper
    {
        public static string QueryBTHPorts(string mac) => throw new NotImplementedException();
    }
}
