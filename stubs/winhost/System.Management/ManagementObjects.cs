// Stand-in for the System.Management object model (objects, properties, searcher, collection,
// errors, date converter): only the members the app calls, answering from the Windows-host
// stand-in state (HostState.cs) through the WQL subset in Wql.cs.
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ManagementStatus
    {
        Failed = -2147217407,
        NotFound = -2147217406,
        NotSupported = -2147217396,
        InvalidNamespace = -2147217394,
        InvalidClass = -2147217392,
        InvalidQuery = -2147217385,
        InvalidMethod = -2147217362,
    }

    public class ManagementException : SystemException
    {
        internal ManagementException(ManagementStatus errorCode, string message) : base(message) => ErrorCode = errorCode;

        public ManagementStatus ErrorCode { get; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }

        public string Name { get; }

        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner) => this.owner = owner;

        public int Count => owner.Values.Count;

        public PropertyData this[string propertyName] => new PropertyData(propertyName, owner.GetPropertyValue(propertyName));

        public IEnumerator GetEnumerator() => owner.Values.Select(p => new PropertyData(p.Key, p.Value)).GetEnumerator();
    }

    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> values;

        internal ManagementBaseObject(Dictionary<string, object> values) => this.values = values;

        internal virtual Dictionary<string, object> Values => values;

        public PropertyDataCollection Properties => new PropertyDataCollection(this);

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName) =>
            Values.TryGetValue(propertyName, out object value) ? value
            : throw new ManagementException(ManagementStatus.NotFound, "Not found: " + propertyName);

        /// <summary>
        /// Does nothing in this stub, unlike System.Management, which releases the underlying WMI
        /// object.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>
        /// Only a single-key path of the form Class.Property='value' is parsed, with an optional
        /// namespace prefix ending in a colon; System.Management also accepts compound keys and
        /// singleton paths, which throw InvalidQuery here.
        /// </summary>
        static readonly Regex PathRx = new(@"^(?:[^'""]*:)?(?<cls>\w+)\.(?<prop>\w+)=(?:'(?<v>(?:[^'\\]|\\.)*)'|""(?<v>(?:[^""\\]|\\.)*)"")$");
        readonly string cls, findProperty, findValue;
        readonly string[] selected;
        string key;

        /// <summary>A path such as Win32_Printer.DeviceID='name'; the instance is read on Get() or first use.</summary>
        public ManagementObject(string path) : base(null)
        {
            var m = PathRx.Match(path ?? "");
            if (!m.Success) throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid object path " + path);
            cls = HostState.ClassName(m.Groups["cls"].Value);
            findProperty = m.Groups["prop"].Value;
            findValue = Regex.Replace(m.Groups["v"].Value, @"\\(.)", "$1");
        }

        internal ManagementObject(string cls, Dictionary<string, object> instance, string[] selected) : base(null)
        {
            this.cls = cls;
            this.selected = selected;
            findProperty = HostState.KeyOf(cls);
            findValue = (string)instance[findProperty];
            Load(instance);
        }

        internal override Dictionary<string, object> Values
        {
            get
            {
                if (values == null) Get();
                return values;
            }
        }

        void Load(Dictionary<string, object> instance)
        {
            key = (string)instance[HostState.KeyOf(cls)];
            values = selected == null ? instance : selected.ToDictionary(p => p, p => instance.TryGetValue(p, out object v) ? v
                : throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid property " + p), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Reads the instance again from the host state.</summary>
        public void Get() => Load(HostState.Instances(cls).FirstOrDefault(i => i.TryGetValue(findProperty, out object v) && HostState.Same(v, findValue))
            ?? throw new ManagementException(ManagementStatus.NotFound, "Not found: " + cls + "." + findProperty + "='" + findValue + "'"));

        string Key
        {
            get
            {
                if (key == null) Get();
                return key;
            }
        }

        public void Delete() => HostState.Delete(cls, Key);

        /// <summary>Runs a method without parameters; the result is the method's ReturnValue (0 = success).</summary>
        public object InvokeMethod(string methodName, object[] args) => HostState.Invoke(cls, Key, methodName);
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items) => this.items = items;

        public int Count => items.Count;

        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString) => query = queryString;

        public ManagementObjectSearcher(string scope, string queryString) : this(queryString)
        {
            // Any scope not ending in root\cimv2 is rejected at construction here;
            // System.Management accepts other existing namespaces and connects only when the query
            // runs.
            if (!scope.EndsWith(@"root\cimv2", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException(ManagementStatus.InvalidNamespace, "Invalid namespace " + scope);
        }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(Wql.Select(query));

        public void Dispose() { }
    }

    /// <summary>CIM datetimes: yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes (+060).</summary>
    public static class ManagementDateTimeConverter
    {
        public static DateTime ToDateTime(string dmtfDate)
        {
            if (dmtfDate == null || dmtfDate.Length != 25) throw new ArgumentOutOfRangeException(nameof(dmtfDate));
            var time = DateTime.ParseExact(dmtfDate[..21], "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, TimeSpan.FromMinutes(int.Parse(dmtfDate[21..], CultureInfo.InvariantCulture))).LocalDateTime;
        }

        public static string ToDmtfDateTime(DateTime date)
        {
            int minutes = date.Kind == DateTimeKind.Utc ? 0 : (int)TimeZoneInfo.Local.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (minutes < 0 ? "-" : "+") + Math.Abs(minutes).ToString("000", CultureInfo.InvariantCulture);
        }
    }
}
