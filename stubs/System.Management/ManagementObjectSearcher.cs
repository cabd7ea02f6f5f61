// Stand-in for System.Management (WMI). Mono's own assembly throws NotImplementedException for
// every query, so this one, loaded from the program's folder, answers the WQL queries the agent
// makes from this machine: Win32_Printer from the CUPS queues (lpstat -v), serial numbers and
// the model from /sys/class/dmi/id, MAC addresses from /sys/class/net. Any other class gives an
// empty collection. Only the members the agent calls are here.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Answers a WQL SELECT by matching it with a regex, reading rows for the named class from
    /// lpstat, DMI files or network interfaces, and keeping only the selected properties of each
    /// row. Unlike WMI, which applies the WHERE clause and raises ManagementException for an
    /// unknown class, this stub ignores every condition except PhysicalAdapter = True on
    /// Win32_NetworkAdapter and gives an empty collection for any other class.
    /// </summary>
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property missing from the row gives null in this stub, while the WMI indexer throws
        /// ManagementException.
        /// </summary>
        public object this[string propertyName] =>
            _properties.TryGetValue(propertyName, out var value) ? value : null;
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        /// <summary>
        /// Disposing releases nothing here, unlike System.Management, whose collection frees its
        /// COM objects.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string DmiFolder = "/sys/class/dmi/id";
        private const string NetFolder = "/sys/class/net";

        private static readonly Regex QueryPattern = new Regex(
            @"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase);

        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectSearcher(SelectQuery query) : this(query.QueryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            var match = QueryPattern.Match(_query);
            if (!match.Success)
            {
                // A query the pattern cannot read raises ArgumentException in this stub, where WMI
                // reports an invalid query as ManagementException.
                throw new ArgumentException("Invalid query: " + _query);
            }

            var selected = match.Groups["properties"].Value.Split(',').Select(p => p.Trim()).ToList();
            var rows = Answer(match.Groups["class"].Value, match.Groups["where"].Value);
            var objects = rows
                .Select(row => row
                    .Where(property => selected.Contains("*") || selected.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
                    .ToDictionary(property => property.Key, property => property.Value, StringComparer.OrdinalIgnoreCase))
                .Select(properties => new ManagementObject(properties))
                .ToList();
            return new ManagementObjectCollection(objects);
        }

        private static IEnumerable<Dictionary<string, object>> Answer(string wmiClass, string where)
        {
            switch (wmiClass.ToLowerInvariant())
            {
                case "win32_printer":
                    return CupsQueues();
                case "win32_bios":
                    return Dmi(("SerialNumber", "product_serial"));
                case "win32_computersystemproduct":
                    return Dmi(("IdentifyingNumber", "product_serial"));
                case "win32_baseboard":
                    return Dmi(("SerialNumber", "board_serial"));
                case "win32_computersystem":
                    return Dmi(("Manufacturer", "sys_vendor"), ("Model", "product_name"));
                case "win32_networkadapter":
                    return NetworkAdapters(Regex.IsMatch(where, @"PhysicalAdapter\s*=\s*True", RegexOptions.IgnoreCase));
                default:
                    return Enumerable.Empty<Dictionary<string, object>>();
            }
        }

        /// <summary>
        /// One printer per line "device for NAME: URI" of lpstat -v; the device URI stands for the
        /// Windows port name.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> CupsQueues()
        {
            var startInfo = new ProcessStartInfo("lpstat", "-v")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            startInfo.EnvironmentVariables["LC_ALL"] = "C";

            string output;
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
            }
            catch (ComponentModel.Win32Exception ex)
            {
                throw new InvalidOperationException("CUPS is not installed: " + ex.Message, ex);
            }

            return Regex.Matches(output, @"^device for (?<name>[^:]+): (?<uri>\S+)", RegexOptions.Multiline)
                .Cast<Match>()
                .Select(m => new Dictionary<string, object>
                {
                    ["Name"] = m.Groups["name"].Value,
                    ["PortName"] = m.Groups["uri"].Value
                })
                .ToList();
        }

        /// <summary>
        /// One object whose properties are read from DMI files; none when no file can be read
        /// (no DMI, or not root).
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> Dmi(params (string Property, string File)[] properties)
        {
            var row = new Dictionary<string, object>();
            foreach (var (property, file) in properties)
            {
                var value = ReadTrimmed(Path.Combine(DmiFolder, file));
                if (!string.IsNullOrEmpty(value))
                {
                    row[property] = value;
                }
            }

            return row.Count == 0 ? new List<Dictionary<string, object>>() : new List<Dictionary<string, object>> { row };
        }

        /// <summary>
        /// An interface is physical when it has a device link (loopback, bridges and tunnels have
        /// none). The MAC is given in the Windows form, upper-case with colons.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> NetworkAdapters(bool physicalOnly)
        {
            if (!Directory.Exists(NetFolder))
            {
                return Enumerable.Empty<Dictionary<string, object>>();
            }

            return Directory.GetDirectories(NetFolder)
                .OrderBy(folder => folder, StringComparer.Ordinal)
                .Select(folder => new
                {
                    Physical = Directory.Exists(Path.Combine(folder, "device")),
                    Mac = ReadTrimmed(Path.Combine(folder, "address"))?.ToUpperInvariant()
                })
                .Where(adapter => adapter.Physical || !physicalOnly)
                .Select(adapter => new Dictionary<string, object>
                {
                    ["MACAddress"] = adapter.Mac
                })
                .ToList();
        }

        private static string ReadTrimmed(string path)
        {
            try
            {
                return File.ReadAllText(path).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
