// Stand-in for WMI's System.Management on machines without WMI (Mono off Windows has none).
// It holds only the members that WBIOSMEUpdate calls, and answers only
// "SELECT * FROM Win32_Processor", from /proc/cpuinfo.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        // One object for each processor block of /proc/cpuinfo, in order.
        public List<ManagementObject> Get()
        {
            if (!string.Equals(queryString.Trim(), "SELECT * FROM Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only SELECT * FROM Win32_Processor is answered: " + queryString);

            var processors = new List<ManagementObject>();
            var fields = new Dictionary<string, string>();
            var lines = new List<string>(File.ReadAllLines("/proc/cpuinfo")) { "" };
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon >= 0)
                {
                    fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                else if (line.Trim() == "" && fields.ContainsKey("processor"))
                {
                    processors.Add(new ManagementObject(fields));
                    fields = new Dictionary<string, string>();
                }
            }
            return processors;
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(Dictionary<string, string> cpuinfo)
        {
            // Windows writes the caption as "Intel64 Family 6 Model 154 Stepping 4", in decimal.
            string architecture = cpuinfo["vendor_id"] == "AuthenticAMD" ? "AMD64" : "Intel64";
            properties["Caption"] = architecture + " Family " + cpuinfo["cpu family"] +
                                    " Model " + cpuinfo["model"] + " Stepping " + cpuinfo["stepping"];
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
