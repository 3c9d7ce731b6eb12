// STAND-IN for WMI (System.Management), whose Mono copy throws NotImplementedException on every
// query. Only the members the program calls: "SELECT ... FROM <class>" is answered with the
// instances of that class in $WINDOWS_STANDIN/wmi.txt (one "[Class]" block an instance).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WindowsStandIn;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Block Data;
        /// <summary>
        /// A property the instance lacks gives null in this stub, whereas System.Management throws
        /// a ManagementException.
        /// </summary>
        public object this[string propertyName] => Data.Values.TryGetValue(propertyName, out var v) ? v : null;
        public IEnumerable<PropertyData> Properties => Data.Values.Select(p => new PropertyData { Name = p.Key, Value = p.Value });
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class ManagementObject : ManagementBaseObject { }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count => items.Count;
        public IEnumerator<ManagementObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string className;

        public ManagementObjectSearcher(string queryString)
        {
            var m = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ManagementException("Invalid query");
            className = m.Groups[1].Value;
        }

        /// <summary>
        /// The scope is ignored in this stub.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

        public ManagementObjectCollection Get()
        {
            // Only the class name counts: WHERE clauses are ignored, and values are strings, not
            // typed WMI values.
            return new ManagementObjectCollection(StandInData.Read("wmi.txt")
                .Where(b => string.Equals(b.Name, className, StringComparison.OrdinalIgnoreCase))
                .Select(b => new ManagementObject { Data = b }).ToList());
        }

        public void Dispose() { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}
