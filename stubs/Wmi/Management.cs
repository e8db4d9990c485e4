// Stand-in for WMI (System.Management), used off Windows in place of the framework's assembly,
// whose Mono build throws NotImplementedException. Only what CoreAffinity.cs calls: the class named
// by a path or by a query's "from" clause answers from this machine; Win32_Processor gives one
// object whose Name is the processor's model, any other class an empty collection.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
            set { _properties[propertyName] = value; }
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
        internal ManagementObjectCollection(string className)
        {
            if (string.Equals(className, "Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                Add(new ManagementObject { ["Name"] = ProcessorName() });
            }
        }

        // The first "model name" of /proc/cpuinfo; where there is none (as on Arm), the architecture.
        private static string ProcessorName()
        {
            string line = File.Exists("/proc/cpuinfo")
                ? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))
                : null;
            return line != null
                ? line.Substring(line.IndexOf(':') + 1).Trim()
                : RuntimeInformation.ProcessArchitecture.ToString();
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(_path);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Regex.Match(_query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
        }
    }
}
