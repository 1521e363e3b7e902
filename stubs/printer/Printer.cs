// Stand-in for the printer device: what the printer is and what it keeps between connections
// (identity given at start, keys and values it was set, firmware upgrade mode, the received image).
using System.Net;
using System.Text;

namespace PrinterStandIn
{
    public class Printer
    {
        public const ushort Key_sn_number = 0x0001;
        public const ushort Key_printer_name = 0x0004;
        public const ushort Key_ipaddr = 0x0065;
        public const ushort Key_subnetmask = 0x0066;
        public const ushort Key_gateway = 0x0067;
        public const ushort Key_tcpserver_port = 0x0088;

        public readonly string Model;
        public readonly string Serial;
        public readonly string MachineCode;
        public readonly string Version;
        public readonly int TcpPort;
        public readonly uint PackLength;
        public readonly bool AnswersUpdateFirmware;
        public readonly bool WholeBlocks;
        public readonly int SplitAcks;
        private readonly string firmwareFile;
        private readonly string fontFile;
        private readonly string stateFile;
        private readonly int stopAckAfter;

        /// <summary>
        /// Guards everything below; connections run on their own threads.
        /// </summary>
        public readonly object Sync = new object();
        private readonly SortedDictionary<ushort, byte[]> keys = new SortedDictionary<ushort, byte[]>();
        private readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>();

        /// <summary>
        /// Set by do "enter_ota" or 1D 75 55 AA, kept across reconnects, left by do "reset_printer".
        /// </summary>
        public bool OtaMode;
        private int ackedPackets;

        /// <summary>
        /// End of the ota image written so far while it has no gap, -1 otherwise.
        /// </summary>
        private long imageEnd = -1;

        public Printer(Dictionary<string, string> options)
        {
            Model = options["model"];
            Serial = options["serial"];
            MachineCode = options["machine-code"];
            Version = options["version"];
            TcpPort = int.Parse(options["tcp"]);
            firmwareFile = options["firmware-file"];
            fontFile = options.GetValueOrDefault("font-file");
            stateFile = options.GetValueOrDefault("state-file");
            PackLength = uint.Parse(options.GetValueOrDefault("pack-length", "1024"));
            stopAckAfter = int.Parse(options.GetValueOrDefault("stop-ack-after", "-1"));
            AnswersUpdateFirmware = options.ContainsKey("update-firmware");
            WholeBlocks = options.ContainsKey("whole-blocks");
            SplitAcks = int.Parse(options.GetValueOrDefault("split-acks", "0"));
            LoadState();
        }

        /// <summary>
        /// getkey: the value as it was set, or the printer's own for name, serial and network keys.
        /// Null for a key the printer has no value for.
        /// </summary>
        public byte[] GetKey(ushort key)
        {
            if (keys.TryGetValue(key, out byte[] value))
            {
                return value;
            }

            switch (key)
            {
                case Key_sn_number: return Encoding.ASCII.GetBytes(Serial);
                case Key_printer_name: return Encoding.ASCII.GetBytes(Model);
                case Key_ipaddr:
                case Key_subnetmask:
                case Key_gateway:
                case Key_tcpserver_port: return Encoding.ASCII.GetBytes(NetworkSetting(key));
            }

            return null;
        }

        /// <summary>
        /// setkey: returns the status byte (0 accepted, 1 value not understood for this key).
        /// </summary>
        public byte SetKey(ushort key, byte[] value)
        {
            bool network = key == Key_ipaddr || key == Key_subnetmask || key == Key_gateway || key == Key_tcpserver_port;
            if (network && Decode(key, value) == null)
            {
                return 1;
            }

            keys[key] = value;
            SaveState();
            return 0;
        }

        /// <summary>
        /// getval: the printer's own parameters, then whatever setval stored. Null when unknown.
        /// </summary>
        public byte[] GetVal(string name)
        {
            switch (name)
            {
                case "printer_name": return Encoding.ASCII.GetBytes(Model);
                case "printer_version": return Encoding.ASCII.GetBytes(values.GetValueOrDefault("printer_version", Version));
                case "pack_length": return BitConverter.GetBytes(PackLength);
            }

            return values.TryGetValue(name, out string value) ? Encoding.UTF8.GetBytes(value) : null;
        }

        public void SetVal(string name, string value)
        {
            values[name] = value;
            SaveState();
        }

        public string SearchReply()
        {
            lock (Sync)
            {
                return "MODEL=" + Model + ";SN=" + Serial + ";IP=" + NetworkSetting(Key_ipaddr) + ";MASK=" + NetworkSetting(Key_subnetmask)
                    + ";GATEWAY=" + NetworkSetting(Key_gateway) + ";PORT=" + NetworkSetting(Key_tcpserver_port);
            }
        }

        /// <summary>
        /// One firmware (ota) or font (font_download) packet. Returns the status byte of the ack
        /// (0 written, 1 CRC mismatch, 2 refused), or null when the printer does not answer.
        /// A packet at offset 0 starts a new image.
        /// </summary>
        public byte? Packet(bool font, uint offset, byte[] data, uint crc)
        {
            if (!font && !OtaMode)
            {
                return null;
            }

            if (offset == 0)
            {
                ackedPackets = 0;
                imageEnd = 0;
            }

            if (stopAckAfter >= 0 && ackedPackets >= stopAckAfter)
            {
                return 2;
            }

            if (Crc32(data) != crc)
            {
                return 1;
            }

            string path = font ? fontFile : firmwareFile;
            if (path != null)
            {
                using (FileStream fs = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(data, 0, data.Length);
                }
            }

            if (!font)
            {
                // Each packet starts within what was written before; one shorter than pack_length
                // is the last.
                imageEnd = offset <= imageEnd ? Math.Max(imageEnd, offset + data.Length) : -1;
                if (imageEnd >= 0 && data.Length < PackLength)
                {
                    Flashed();
                }
            }

            ackedPackets++;
            return 0;
        }

        /// <summary>
        /// update_firmware: the blocks received before ^END make the image.
        /// </summary>
        public void WriteImage(byte[] image)
        {
            File.WriteAllBytes(firmwareFile, image);
            Flashed();
        }

        /// <summary>
        /// A whole image whose first line is "<model> firmware <version>" makes that version the
        /// printer's printer_version, kept in the state file; any other image leaves it.
        /// </summary>
        private void Flashed()
        {
            string[] words = (File.ReadLines(firmwareFile).FirstOrDefault() ?? string.Empty).Trim().Split(' ');
            if (words.Length >= 3 && words[^2] == "firmware")
            {
                SetVal("printer_version", words[^1]);
            }
        }

        /// <summary>
        /// Standard CRC-32 (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final
        /// xor 0xFFFFFFFF) over the packet's data bytes.
        /// </summary>
        public static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            return ~crc;
        }

        private string NetworkSetting(ushort key)
        {
            if (keys.TryGetValue(key, out byte[] value))
            {
                return Decode(key, value);
            }

            return key == Key_subnetmask ? "255.255.255.0" : key == Key_tcpserver_port ? TcpPort.ToString() : "127.0.0.1";
        }

        /// <summary>
        /// Network values are taken as ASCII text ("192.168.1.50", "9100") or binary: an address
        /// as 4 bytes in network order, a port as 2 or 4 bytes little-endian. Null if neither fits.
        /// </summary>
        private static string Decode(ushort key, byte[] value)
        {
            string text = Encoding.ASCII.GetString(value).TrimEnd('\0');
            bool isText = text.Length > 0 && text.All(c => char.IsAsciiDigit(c) || c == '.');
            if (key == Key_tcpserver_port)
            {
                if (isText)
                {
                    return ushort.TryParse(text, out ushort port) ? port.ToString() : null;
                }

                return value.Length == 2 ? BitConverter.ToUInt16(value, 0).ToString() : value.Length == 4 && BitConverter.ToUInt32(value, 0) <= ushort.MaxValue ? BitConverter.ToUInt32(value, 0).ToString() : null;
            }

            if (isText && text.Count(c => c == '.') == 3 && IPAddress.TryParse(text, out IPAddress address))
            {
                return address.ToString();
            }

            return value.Length == 4 ? new IPAddress(value).ToString() : null;
        }

        /// <summary>
        /// State file: "key_XXXX=<hex>" for every key set (XXXX the key in hex), "val_<name>=<text>"
        /// for every setval and the flashed printer_version, and the network settings in plain text
        /// (ipaddr, subnetmask, gateway, port) for readers. Only the key_ and val_ lines are read back.
        /// </summary>
        private void LoadState()
        {
            if (stateFile == null || !File.Exists(stateFile))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(stateFile))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("key_") && equals > 0)
                {
                    keys[Convert.ToUInt16(line.Substring(4, equals - 4), 16)] = Convert.FromHexString(line.Substring(equals + 1));
                }
                else if (line.StartsWith("val_") && equals > 0)
                {
                    values[line.Substring(4, equals - 4)] = line.Substring(equals + 1);
                }
            }
        }

        private void SaveState()
        {
            if (stateFile == null)
            {
                return;
            }

            List<string> lines = new List<string>
            {
                "ipaddr=" + NetworkSetting(Key_ipaddr),
                "subnetmask=" + NetworkSetting(Key_subnetmask),
                "gateway=" + NetworkSetting(Key_gateway),
                "port=" + NetworkSetting(Key_tcpserver_port),
            };
            lines.AddRange(keys.Select(k => "key_" + k.Key.ToString("X4") + "=" + Convert.ToHexString(k.Value)));
            lines.AddRange(values.Select(v => "val_" + v.Key + "=" + v.Value));
            File.WriteAllLines(stateFile, lines);
        }
    }
}
