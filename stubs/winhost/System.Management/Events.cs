// Stand-in for WMI event delivery: __InstanceCreationEvent / __InstanceDeletionEvent queries with
// WITHIN n on a class, delivered by comparing the class's instances in the Windows-host stand-in
// state every n seconds, the way WMI itself polls for WITHIN queries.
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName) => QueryString = queryOrEventClassName;

        public string QueryString { get; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) => NewEvent = newEvent;

        public ManagementBaseObject NewEvent { get; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        /// <summary>
        /// Only this exact form is accepted; WMI also takes __InstanceModificationEvent and other
        /// WHERE clauses, which throw InvalidQuery here.
        /// </summary>
        static readonly Regex EventRx = new(@"^\s*SELECT\s+\*\s+FROM\s+__Instance(?<kind>Creation|Deletion)Event\s+WITHIN\s+(?<within>\d+(?:\.\d+)?)\s+WHERE\s+TargetInstance\s+ISA\s+'(?<cls>\w+)'\s*$",
            RegexOptions.IgnoreCase);
        readonly WqlEventQuery query;
        readonly object gate = new();
        Timer timer;
        TimeSpan within;
        string cls;
        bool creation;
        Dictionary<string, Dictionary<string, object>> seen;

        public ManagementEventWatcher(WqlEventQuery query) => this.query = query;

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            var m = EventRx.Match(query.QueryString ?? "");
            if (!m.Success) throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query " + query.QueryString);
            cls = HostState.ClassName(m.Groups["cls"].Value);
            creation = m.Groups["kind"].Value.Equals("Creation", StringComparison.OrdinalIgnoreCase);
            within = TimeSpan.FromSeconds(double.Parse(m.Groups["within"].Value, CultureInfo.InvariantCulture));
            seen = Snapshot();
            lock (gate) timer = new Timer(_ => Poll(), null, within, Timeout.InfiniteTimeSpan);
        }

        Dictionary<string, Dictionary<string, object>> Snapshot()
        {
            var instances = new Dictionary<string, Dictionary<string, object>>();
            foreach (var instance in HostState.Instances(cls))
                instances[(string)instance[HostState.KeyOf(cls)]] = instance;
            return instances;
        }

        void Poll()
        {
            try
            {
                var now = Snapshot();
                var (from, against) = creation ? (now, seen) : (seen, now);
                var changed = from.Where(p => !against.ContainsKey(p.Key)).Select(p => p.Value).ToList();
                seen = now;
                foreach (var instance in changed)
                {
                    // The event carries only TargetInstance, so reading TIME_CREATED or other
                    // __Event properties throws NotFound here, while WMI supplies them.
                    var newEvent = new ManagementBaseObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["TargetInstance"] = new ManagementBaseObject(instance),
                    });
                    // As WMI does, a handler's exception stays with that handler.
                    foreach (EventArrivedEventHandler handler in EventArrived?.GetInvocationList() ?? Array.Empty<Delegate>())
                        try { handler(this, new EventArrivedEventArgs(newEvent)); } catch { }
                }
            }
            catch (Exception e) when (e is IOException or ManagementException)
            {
                // The state is being rewritten or went away: look again at the next interval.
            }
            lock (gate) timer?.Change(within, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Dispose() => Stop();
    }
}
