// Stand-in for the Windows host behind WMI (spooler, ports, USB devices): reads and rewrites the
// state files in $WINHOST_DIR (formats in ../README.md) and turns them into the WMI classes the
// app queries, with the methods it invokes on them.
using System.Globalization;

namespace System.Management
{
    internal static class HostState
    {
        static readonly string[] Classes = { "Win32_Printer", "Win32_PrintJob", "Win32_TCPIPPrinterPort", "Win32_USBHub", "Win32_SerialPort" };
        const uint JobPaused = 1, JobSpooling = 8, JobErrors = 2 | 32 | 64 | 1024;
        static readonly string[] JobBits = { "Paused", "Error", "Deleting", "Spooling", "Printing", "Offline", "Paper Out",
            "Printed", "Deleted", "Blocked", "User Intervention Required", "Restarting" };

        static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("WINHOST_DIR");
                if (string.IsNullOrEmpty(dir))
                    throw new ManagementException(ManagementStatus.Failed, "WINHOST_DIR is not set: no Windows host here");
                return dir;
            }
        }

        internal static bool Same(object a, string b) => string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), b, StringComparison.OrdinalIgnoreCase);

        static string Field(string[] row, int i) => i < row.Length ? row[i] : "";

        static uint Number(string s) => uint.TryParse(s, out uint v) ? v : 0;

        static List<string[]> Read(string file)
        {
            string path = Path.Combine(Dir, file);
            if (!File.Exists(path)) return new List<string[]>();
            return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
        }

        static void Write(string file, IEnumerable<string[]> rows)
        {
            string path = Path.Combine(Dir, file), temp = path + ".tmp" + Environment.ProcessId;
            File.WriteAllLines(temp, rows.Select(r => string.Join('\t', r)));
            File.Move(temp, path, true);
        }

        internal static string ClassName(string name) =>
            Classes.FirstOrDefault(c => c.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ManagementException(ManagementStatus.InvalidClass, "Invalid class " + name);

        internal static string KeyOf(string cls) => cls is "Win32_Printer" or "Win32_USBHub" or "Win32_SerialPort" ? "DeviceID" : "Name";

        static string JobName(string[] job) => job[0] + ", " + job[1];

        internal static List<Dictionary<string, object>> Instances(string cls)
        {
            var list = new List<Dictionary<string, object>>();
            void Add(params (string, object)[] props) =>
                list.Add(props.ToDictionary(p => p.Item1, p => p.Item2, StringComparer.OrdinalIgnoreCase));
            switch (cls)
            {
                case "Win32_Printer":
                    var pluggedPorts = Read("usb").Select(r => Field(r, 2)).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    var paused = Read("paused").Select(r => r[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    string defaultName = Read("default").Select(r => r[0]).FirstOrDefault();
                    var jobs = Read("jobs");
                    foreach (var row in Read("printers"))
                    {
                        string name = row[0], port = Field(row, 2);
                        // A USB queue whose device is unplugged goes offline, as Windows shows it.
                        bool offline = port.StartsWith("USB", StringComparison.OrdinalIgnoreCase) && !pluggedPorts.Contains(port);
                        bool isPaused = paused.Contains(name), busy = jobs.Any(j => Same(j[0], name));
                        bool network = name.StartsWith(@"\\");
                        // Shared is always false here, and Local or Network depends only on a
                        // leading double backslash in the name; Windows reports each queue's real
                        // sharing and connection.
                        Add(("Name", name), ("DeviceID", name), ("DriverName", Field(row, 1)), ("PortName", port),
                            ("Default", Same(defaultName, name)), ("WorkOffline", offline),
                            ("PrinterStatus", (ushort)(offline ? 7 : isPaused ? 1 : busy ? 4 : 3)),
                            ("ExtendedPrinterStatus", (ushort)(offline ? 7 : isPaused ? 8 : busy ? 4 : 3)),
                            ("Shared", false), ("Local", !network), ("Network", network));
                    }
                    break;
                case "Win32_PrintJob":
                    foreach (var job in Read("jobs"))
                    {
                        uint mask = Number(Field(job, 4));
                        Add(("Name", JobName(job)), ("JobId", Number(job[1])), ("Document", Field(job, 2)), ("Owner", Field(job, 3)),
                            ("StatusMask", mask),
                            ("JobStatus", string.Join(" | ", JobBits.Where((_, bit) => (mask & (1u << bit)) != 0))),
                            ("Status", (mask & JobErrors) != 0 ? "Error" : "OK"),
                            ("TotalPages", Number(Field(job, 5))), ("PagesPrinted", Number(Field(job, 6))),
                            ("Size", Number(Field(job, 7))), ("TimeSubmitted", Field(job, 8)));
                    }
                    break;
                case "Win32_TCPIPPrinterPort":
                    foreach (var row in Read("ports"))
                        Add(("Name", row[0]), ("HostAddress", Field(row, 1)), ("PortNumber", Number(Field(row, 2))));
                    break;
                case "Win32_USBHub":
                    foreach (var row in Read("usb"))
                    {
                        string id = $@"USB\{Field(row, 4)}\{Field(row, 1)}";
                        Add(("DeviceID", id), ("PNPDeviceID", id), ("Name", row[0]), ("Description", row[0]));
                    }
                    break;
                case "Win32_SerialPort":
                    // Windows gives the serial (SPP) service of a paired Bluetooth device a COM port; its
                    // device id carries the device's address.
                    foreach (var row in Read("bluetooth").Where(r => Field(r, 4) is "paired" or "connected"))
                    {
                        string com = Field(row, 3);
                        Add(("DeviceID", com), ("PNPDeviceID", $@"BTHENUM\{{00001101-0000-1000-8000-00805F9B34FB}}_LOCALMFG&0002\7&0&0&{Field(row, 1)}_C00000000"),
                            ("Name", $"Standard Serial over Bluetooth link ({com})"), ("Description", "Standard Serial over Bluetooth link"));
                    }
                    break;
            }
            return list;
        }

        /// <summary>
        /// Only these five printer methods and job pause and resume exist here; others throw
        /// InvalidMethod. Each known method always returns 0 once the state file is rewritten,
        /// where Windows can return a failure code.
        /// </summary>
        internal static object Invoke(string cls, string key, string method)
        {
            string m = method.ToLowerInvariant();
            if (cls == "Win32_Printer" && m == "pause")
                Write("paused", Read("paused").Where(r => !Same(r[0], key)).Append(new[] { key }));
            else if (cls == "Win32_Printer" && m == "resume")
                Write("paused", Read("paused").Where(r => !Same(r[0], key)));
            else if (cls == "Win32_Printer" && m == "cancelalljobs")
                Write("jobs", Read("jobs").Where(j => !Same(j[0], key)));
            else if (cls == "Win32_Printer" && m == "printtestpage")
                AddJob(key, "Test Page");
            else if (cls == "Win32_Printer" && m == "setdefaultprinter")
                Write("default", new[] { new[] { key } });
            else if (cls == "Win32_PrintJob" && m is "pause" or "resume")
                Write("jobs", Read("jobs").Select(j =>
                {
                    if (!Same(JobName(j), key)) return j;
                    uint mask = Number(Field(j, 4));
                    j[4] = (m == "pause" ? mask | JobPaused : mask & ~JobPaused).ToString(CultureInfo.InvariantCulture);
                    return j;
                }));
            else
                throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method " + cls + "." + method);
            return 0u;
        }

        /// <summary>A new job waits spooled, one page, nothing printed yet; ids count up over all queues.</summary>
        internal static void AddJob(string printer, string document)
        {
            var jobs = Read("jobs");
            uint id = jobs.Select(j => Number(j[1])).DefaultIfEmpty(0u).Max() + 1;
            // A new job always has one page, nothing printed, size 0 and only the spooling bit; on
            // Windows these come from the spooled document.
            jobs.Add(new[] { printer, id.ToString(CultureInfo.InvariantCulture), document, Environment.UserName,
                JobSpooling.ToString(CultureInfo.InvariantCulture), "1", "0", "0", ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now) });
            Write("jobs", jobs);
        }

        internal static void Delete(string cls, string key)
        {
            switch (cls)
            {
                case "Win32_Printer":
                    foreach (string file in new[] { "printers", "jobs", "paused", "default" })
                        Write(file, Read(file).Where(r => !Same(r[0], key)));
                    break;
                case "Win32_PrintJob":
                    Write("jobs", Read("jobs").Where(j => !Same(JobName(j), key)));
                    break;
                case "Win32_TCPIPPrinterPort":
                    Write("ports", Read("ports").Where(r => !Same(r[0], key)));
                    break;
                // Only printers, jobs and TCP/IP ports can be deleted here; every other class
                // throws NotSupported.
                default:
                    throw new ManagementException(ManagementStatus.NotSupported, "Cannot delete " + cls);
            }
        }
    }
}
