// Stand-in for WMI's query engine: the WQL subset the app issues, answered from the Windows-host
// stand-in state. SELECT * or a property list, FROM one class, an optional WHERE of conditions
// joined by AND, each `property = | <> | != | LIKE value` (quoted string, number, TRUE/FALSE).
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class Wql
    {
        /// <summary>
        /// OR, NOT, parentheses, &lt;, &gt; and IS NULL throw InvalidQuery here, though WQL accepts
        /// them.
        /// </summary>
        static readonly Regex SelectRx = new(@"^\s*SELECT\s+(?<props>\*|\w+(?:\s*,\s*\w+)*)\s+FROM\s+(?<cls>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex ConditionRx = new(@"\G\s*(?<p>\w+)\s*(?<op>=|<>|!=|LIKE\b)\s*(?:'(?<s>(?:[^'\\]|\\.)*)'|""(?<s>(?:[^""\\]|\\.)*)""|(?<w>[\w.+-]+))\s*(?:AND\b|$)",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        internal static List<ManagementObject> Select(string query)
        {
            var m = SelectRx.Match(query ?? "");
            if (!m.Success) throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query " + query);
            string cls = HostState.ClassName(m.Groups["cls"].Value);
            string[] props = m.Groups["props"].Value == "*" ? null : m.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToArray();
            var conditions = Conditions(m.Groups["where"].Value, query);
            return HostState.Instances(cls).Where(i => conditions.All(c => c(i))).Select(i => new ManagementObject(cls, i, props)).ToList();
        }

        static List<Func<Dictionary<string, object>, bool>> Conditions(string where, string query)
        {
            var list = new List<Func<Dictionary<string, object>, bool>>();
            for (int at = 0; at < where.Length;)
            {
                var c = ConditionRx.Match(where, at);
                if (!c.Success || c.Length == 0) throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid query " + query);
                at += c.Length;
                string property = c.Groups["p"].Value, op = c.Groups["op"].Value.ToUpperInvariant();
                string value = c.Groups["s"].Success ? Regex.Replace(c.Groups["s"].Value, @"\\(.)", "$1") : c.Groups["w"].Value;
                // Only % and _ are wildcards here; WQL's bracketed character sets are matched as
                // literal text.
                var like = op == "LIKE" ? new Regex("^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline) : null;
                list.Add(instance =>
                {
                    if (!instance.TryGetValue(property, out object v))
                        throw new ManagementException(ManagementStatus.InvalidQuery, "Invalid property " + property);
                    bool equal = like != null ? like.IsMatch(Convert.ToString(v, CultureInfo.InvariantCulture) ?? "") : HostState.Same(v, value);
                    return op is "<>" or "!=" ? !equal : equal;
                });
            }
            return list;
        }
    }
}
