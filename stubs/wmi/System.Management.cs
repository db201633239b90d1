// Stand-in for the framework's System.Management (WMI), which Mono leaves unimplemented: only the
// members that SM4.GetPcInfo calls, answering its two classes from this machine at each query.
// Win32_DiskDrive: one instance per disk in /sys/block that has a device/model file (Model).
// Win32_ComputerSystem: one instance (SystemType from the OS architecture; TotalPhysicalMemory
// in bytes from /proc/meminfo). Any other class has no instances. It is placed beside the
// programs that run the library, where Mono loads it before its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class ManagementClass
    {
        readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            if (path == "Win32_DiskDrive")
            {
                foreach (string disk in Directory.GetDirectories("/sys/block"))
                {
                    string model = Path.Combine(disk, "device", "model");
                    if (File.Exists(model))
                        instances.Add(new ManagementObject(new Dictionary<string, object> { { "Model", File.ReadAllText(model).Trim() } }));
                }
            }
            else if (path == "Win32_ComputerSystem")
            {
                string memTotal = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"));
                instances.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "SystemType", SystemType(RuntimeInformation.OSArchitecture) },
                    { "TotalPhysicalMemory", ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024 },
                }));
            }
            return new ManagementObjectCollection(instances);
        }

        static string SystemType(Architecture architecture)
        {
            switch (architecture)
            {
                case Architecture.X64: return "x64-based PC";
                case Architecture.X86: return "X86-based PC";
                default: return architecture.ToString().ToUpperInvariant() + "-based PC";
            }
        }
    }

    public class ManagementObjectCollection
    {
        readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            List<ManagementObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current => inner.Current;

            public bool MoveNext() => inner.MoveNext();

            public void Dispose() => inner.Dispose();
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName] => new PropertyData(values[propertyName]);
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
