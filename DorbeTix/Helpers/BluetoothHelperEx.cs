using DorbeTix.ViewModels.Controls;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Management;

namespace DorbeTix.Views.Bluetooth
{
    /// <summary>
    /// Finds Bluetooth printers through the system's Bluetooth radio (32feet) and pairs with them. A
    /// device is named by its Bluetooth name, e.g. "SP410-BBCC"; the devices of the last search are kept.
    /// </summary>
    public class BluetoothHelperEx
    {
        private readonly BluetoothClient _client = new BluetoothClient();
        private List<BluetoothDeviceInfo> _devices = new List<BluetoothDeviceInfo>();

        /// <summary>
        /// Searches the devices in range (paired or not); one row for each device that has a name.
        /// </summary>
        public async Task<List<BluetoothDriverSingleViewModel>> GetBluetoothDevice()
        {
            _devices = await Task.Run(() => _client.DiscoverDevices().Where(d => !string.IsNullOrEmpty(d.DeviceName)).ToList());
            return _devices.Select(d => new BluetoothDriverSingleViewModel { Model = d.DeviceName }).ToList();
        }

        /// <summary>
        /// The address of the named device as 12 hex digits, e.g. "001122AABBCC"; "" when no such device is in range.
        /// </summary>
        public string GetBluetoothDeviecMac(string name)
        {
            return Find(name)?.DeviceAddress.ToString() ?? "";
        }

        /// <summary>
        /// Pairs with the named device, the password as PIN, and returns the COM port Windows gives its
        /// serial service (e.g. "COM3"); "" when the device is not in range or refuses the PIN.
        /// </summary>
        public string GetBluetoothDeviecCOMInfo(string name, string password)
        {
            var device = Find(name);
            if (device == null || !BluetoothSecurity.PairRequest(device.DeviceAddress, password))
            {
                return "";
            }
            return BTHelper.QueryBTHPorts(device.DeviceAddress.ToString());
        }

        private BluetoothDeviceInfo Find(string name)
        {
            // A device not seen by the last search is looked for once more.
            return _devices.FirstOrDefault(d => d.DeviceName == name)
                ?? (_devices = _client.DiscoverDevices().ToList()).FirstOrDefault(d => d.DeviceName == name);
        }
    }

    public class BTHelper
    {
        /// <summary>
        /// The COM port of the serial (SPP) service of the paired device with that address (12 hex digits):
        /// Windows lists it as a serial port whose Bluetooth (BTHENUM) device id ends in "&amp;&lt;address&gt;_...".
        /// "" when the device has none.
        /// </summary>
        public static string QueryBTHPorts(string mac)
        {
            using var searcher = new ManagementObjectSearcher("SELECT DeviceID, PNPDeviceID FROM Win32_SerialPort WHERE PNPDeviceID LIKE 'BTHENUM%'");
            foreach (ManagementBaseObject port in searcher.Get())
            {
                if (port["PNPDeviceID"]?.ToString().ToUpperInvariant().Contains("&" + mac.ToUpperInvariant() + "_") == true)
                {
                    return port["DeviceID"].ToString();
                }
            }
            return "";
        }
    }
}
