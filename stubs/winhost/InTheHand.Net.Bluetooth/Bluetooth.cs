// Stand-in for the 32feet package (InTheHand.Net.Bluetooth) when not on Windows: the Bluetooth radio
// of the Windows-host stand-in. Devices in range are the lines of $WINHOST_DIR/bluetooth (name, MAC,
// password, COM port, state visible / paired / connected; see ../README.md). Only the members the app
// calls: discovery (names and addresses) and pairing with a PIN.
using System.Globalization;

namespace InTheHand.Net
{
    /// <summary>A Bluetooth device address; ToString gives its 12 hex digits, e.g. "001122AABBCC".</summary>
    public sealed class BluetoothAddress : IEquatable<BluetoothAddress>
    {
        private readonly ulong _address;

        public BluetoothAddress(ulong address) => _address = address;

        /// <summary>Takes "001122AABBCC", "00:11:22:AA:BB:CC" or "00-11-22-AA-BB-CC".</summary>
        public static BluetoothAddress Parse(string address) =>
            new BluetoothAddress(ulong.Parse(address.Replace(":", "").Replace("-", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture));

        public override string ToString() => _address.ToString("X12", CultureInfo.InvariantCulture);

        public bool Equals(BluetoothAddress other) => other is not null && other._address == _address;

        public override bool Equals(object obj) => Equals(obj as BluetoothAddress);

        public override int GetHashCode() => _address.GetHashCode();
    }
}

namespace InTheHand.Net.Sockets
{
    /// <summary>A device the radio found: its name and address as they were at discovery.</summary>
    public sealed class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, string name)
        {
            DeviceAddress = address;
            DeviceName = name;
        }

        public BluetoothAddress DeviceAddress { get; }

        public string DeviceName { get; }
    }

    public class BluetoothClient : IDisposable
    {
        /// <summary>The devices in range, paired or not.</summary>
        public IReadOnlyCollection<BluetoothDeviceInfo> DiscoverDevices() =>
            Bluetooth.Radio.Read().Select(d => new BluetoothDeviceInfo(BluetoothAddress.Parse(d[1]), d[0])).ToList();

        public void Dispose() { }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothSecurity
    {
        /// <summary>Pairs with the device: true when it is in range and the PIN is its password (a device
        /// without password takes any PIN). A paired device keeps its state when already connected.</summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            var devices = Radio.Read();
            var found = devices.FirstOrDefault(d => BluetoothAddress.Parse(d[1]).Equals(device));
            if (found == null || (found[2] != "" && found[2] != pin)) return false;
            if (found[4] != "connected") found[4] = "paired";
            Radio.Write(devices);
            return true;
        }
    }

    /// <summary>The state file of the Windows-host stand-in's Bluetooth devices.</summary>
    internal static class Radio
    {
        private static string File
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("WINHOST_DIR");
                if (string.IsNullOrEmpty(dir))
                    throw new PlatformNotSupportedException("WINHOST_DIR is not set: no Bluetooth radio here");
                return Path.Combine(dir, "bluetooth");
            }
        }

        /// <summary>The lines, each with its five fields (missing ones empty).</summary>
        internal static List<string[]> Read() =>
            !System.IO.File.Exists(File) ? new List<string[]>() :
            System.IO.File.ReadAllLines(File).Where(l => l.Length > 0)
                .Select(l => l.Split('\t').Concat(Enumerable.Repeat("", 5)).Take(5).ToArray()).ToList();

        internal static void Write(IEnumerable<string[]> devices)
        {
            string temp = File + ".tmp" + Environment.ProcessId;
            System.IO.File.WriteAllLines(temp, devices.Select(d => string.Join('\t', d)));
            System.IO.File.Move(temp, File, true);
        }
    }
}
