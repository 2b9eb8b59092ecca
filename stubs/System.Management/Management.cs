// Stand-in for Windows' WMI (System.Management), which is not here: only the members that
// LPCSerial calls. Instances of Win32_SerialPort come from the text file named by the environment
// variable WMI_SERIALPORTS, one port a line as "DeviceID<TAB>Caption", in file order. No
// variable, or no file, gives no ports.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A name other than DeviceID or Caption throws KeyNotFoundException in this stub, where
        /// WMI throws ManagementException.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }

    public class ManagementClass : IDisposable
    {
        readonly string _path;

        public ManagementClass(string path)
        {
            _path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var file = Environment.GetEnvironmentVariable("WMI_SERIALPORTS");
            // Any class path other than Win32_SerialPort gives an empty collection in this stub,
            // where WMI queries that class.
            if (_path != "Win32_SerialPort" || string.IsNullOrEmpty(file) || !File.Exists(file))
                return new ManagementObjectCollection(new List<ManagementObject>());
            var ports = File.ReadAllLines(file)
                .Where(line => line.Length > 0)
                .Select(line => line.Split(new[] { '\t' }, 2))
                .Select(fields => new ManagementObject(new Dictionary<string, object>
                {
                    { "DeviceID", fields[0] },
                    { "Caption", fields.Length > 1 ? fields[1] : null },
                }));
            return new ManagementObjectCollection(ports.ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(_objects);
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            readonly List<ManagementObject> _objects;
            int _index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                _objects = objects;
            }

            public ManagementObject Current
            {
                get { return _objects[_index]; }
            }

            public bool MoveNext()
            {
                return ++_index < _objects.Count;
            }

            public void Dispose()
            {
            }
        }
    }
}
