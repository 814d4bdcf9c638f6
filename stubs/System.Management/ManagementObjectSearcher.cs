// Stand-in for the framework's System.Management (WMI), which Mono does not implement. Only what the
// program calls: a searcher answering "SELECT * FROM Win32_SerialPort" with the machine's serial
// ports as SerialPort.GetPortNames() lists them, each with DeviceID, Description, ProviderType,
// Status and a MOF text. Nothing here holds a system resource, so Dispose has nothing to release.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum TextFormat
    {
        Mof
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            // Only a bare SELECT * FROM query naming one class matches; the real searcher accepts
            // any WQL text, such as a query with a WHERE clause, while this stub throws
            // ArgumentException for anything else.
            var match = Regex.Match(queryString ?? string.Empty, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success) throw new ArgumentException("Only 'SELECT * FROM <class>' queries are supported: " + queryString, "queryString");
            _className = match.Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(_className, "Win32_SerialPort", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only the Win32_SerialPort class is supported: " + _className);
            return new ManagementObjectCollection(SerialPort.GetPortNames().Distinct().OrderBy(name => name).Select(CreateSerialPort));
        }

        public void Dispose()
        {
        }

        private static ManagementBaseObject CreateSerialPort(string portName)
        {
            var path = Path.IsPathRooted(portName) ? portName : null;
            var shortName = Path.GetFileName(portName);
            var isUsb = shortName.IndexOf("USB", StringComparison.OrdinalIgnoreCase) >= 0 || shortName.IndexOf("ACM", StringComparison.OrdinalIgnoreCase) >= 0;
            return new ManagementBaseObject("Win32_SerialPort", new Dictionary<string, object>
            {
                { "DeviceID", portName },
                { "Description", isUsb ? "USB Serial Device" : "Communications Port" },
                { "ProviderType", isUsb ? "USB Serial Port" : "RS232 Serial Port" },
                { "Status", path == null || File.Exists(path) ? "OK" : "Unknown" },
            });
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly string _className;
        private readonly IDictionary<string, object> _properties;

        internal ManagementBaseObject(string className, IDictionary<string, object> properties)
        {
            _className = className;
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A missing property throws ArgumentException here, where the real
                // ManagementBaseObject throws ManagementException; only the four properties set in
                // CreateSerialPort exist, not the full Win32_SerialPort set.
                if (!_properties.TryGetValue(propertyName, out value)) throw new ArgumentException("Not found: " + propertyName, "propertyName");
                return value;
            }
        }

        public string GetText(TextFormat format)
        {
            if (format != TextFormat.Mof) throw new ArgumentOutOfRangeException("format");
            var text = new StringBuilder();
            text.Append("\ninstance of ").Append(_className).Append("\n{\n");
            foreach (var property in _properties.OrderBy(item => item.Key, StringComparer.Ordinal))
                text.Append('\t').Append(property.Key).Append(" = \"").Append(Convert.ToString(property.Value).Replace("\\", "\\\\").Replace("\"", "\\\"")).Append("\";\n");
            return text.Append("};\n").ToString();
        }

        public void Dispose()
        {
        }
    }
}
