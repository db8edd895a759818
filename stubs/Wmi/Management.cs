// Stand-in for WMI (System.Management) on machines without it: only the members Hardware calls,
// answering the WMI classes it asks for from what this machine tells (network adapters, the
// processor in /proc/cpuinfo, the disks under /sys/block).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                if (!values.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found");
                return new PropertyData { Value = value };
            }
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(Values); }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>
        /// A disk's partitions and their logical disks: this machine has no drive letters, so a
        /// disk has none to relate.
        /// </summary>
        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            return new ManagementObjectCollection(new List<ManagementObject>());
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return items.Cast<ManagementBaseObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal static ManagementObjectCollection Of(string className)
        {
            List<ManagementObject> items = new List<ManagementObject>();
            switch (className)
            {
                case "Win32_NetworkAdapterConfiguration":
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        ManagementObject mo = new ManagementObject();
                        mo.Values["MacAddress"] = string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                        mo.Values["IPEnabled"] = adapter.OperationalStatus == OperationalStatus.Up && adapter.GetIPProperties().UnicastAddresses.Count > 0;
                        items.Add(mo);
                    }
                    break;
                case "Win32_Processor":
                    foreach (string block in ReadText("/proc/cpuinfo").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Dictionary<string, string> cpu = block.Split('\n').Where(l => l.Contains(":"))
                            .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                            .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                        if (!cpu.ContainsKey("processor"))
                            continue;
                        ManagementObject mo = new ManagementObject();
                        mo.Values["Manufacturer"] = First(cpu, "vendor_id", "CPU implementer");
                        mo.Values["ProcessorId"] = First(cpu, "cpu family", "CPU architecture") + "-" + First(cpu, "model", "CPU part") + "-" + First(cpu, "stepping", "CPU revision");
                        items.Add(mo);
                    }
                    break;
                case "Win32_DiskDrive":
                case "Win32_PhysicalMedia":
                    foreach (string disk in Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block") : new string[0])
                    {
                        string device = Path.Combine(disk, "device");
                        if (!Directory.Exists(device))
                            continue;
                        ManagementObject mo = new ManagementObject();
                        string model = ReadText(Path.Combine(device, "model")).Trim();
                        mo.Values["Model"] = model != "" ? model : Path.GetFileName(disk);
                        string bus = ReadText(Path.Combine(device, "modalias"));
                        mo.Values["InterfaceType"] = bus.Contains(":") ? bus.Substring(0, bus.IndexOf(':')) : "";
                        string serial = (ReadText(Path.Combine(disk, "serial")) + ReadText(Path.Combine(device, "serial"))).Trim();
                        mo.Values["SerialNumber"] = serial != "" ? serial : null;
                        items.Add(mo);
                    }
                    break;
            }
            return new ManagementObjectCollection(items);
        }

        private static string ReadText(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        private static string First(Dictionary<string, string> values, string name, string otherName)
        {
            string value;
            return values.TryGetValue(name, out value) || values.TryGetValue(otherName, out value) ? value : "";
        }
    }

    public class ManagementClass : ManagementObject
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return ManagementObjectCollection.Of(path);
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string className;

        /// <summary>
        /// Takes a "SELECT * FROM class" query; the class after FROM is what Get answers.
        /// </summary>
        public ManagementObjectSearcher(string query)
        {
            className = query.Substring(query.IndexOf("FROM ", StringComparison.OrdinalIgnoreCase) + 5).Trim();
        }

        public ManagementObjectCollection Get()
        {
            return ManagementObjectCollection.Of(className);
        }
    }
}
