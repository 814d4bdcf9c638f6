// Stand-in for the outside transport library: a parameter addressed by the hash of its name.
using System;
using System.Globalization;
using System.Text;

namespace TransportLevel
{
    [Serializable]
    public class JalmenexParameter
    {
        public JalmenexParameter(string name, IValueConverter valueConverter, int index = -1)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            ValueConverter = valueConverter ?? throw new ArgumentNullException(nameof(valueConverter));
            Index = index;
            Hash = ComputeHash(name);
        }

        public string Name { get; }

        public ushort Hash { get; }

        public bool HasIndex => Index >= 0;

        public int Index { get; }

        public object Value { get; set; }

        public IValueConverter ValueConverter { get; }

        /// <summary>
        /// 16-bit FNV-1a over the lower-case ASCII name.
        /// </summary>
        public static ushort ComputeHash(string name)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.ASCII.GetBytes(name.ToLowerInvariant()))
                hash = (hash ^ b) * 16777619;
            return (ushort)(hash ^ (hash >> 16));
        }
    }

    /// <summary>
    /// Turns a parameter value into frame data and back.
    /// </summary>
    public interface IValueConverter
    {
        object ConvertTo(byte[] data);

        byte[] ConvertFrom(object value);
    }

    [Serializable]
    public class TextConverter : IValueConverter
    {
        public object ConvertTo(byte[] data) => Encoding.ASCII.GetString(data);

        public byte[] ConvertFrom(object value) => Encoding.ASCII.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
    }

    [Serializable]
    public class IntegerConverter : IValueConverter
    {
        public object ConvertTo(byte[] data) => BitConverter.ToInt32(data, 0);

        public byte[] ConvertFrom(object value) => BitConverter.GetBytes(Convert.ToInt32(value, CultureInfo.InvariantCulture));
    }
}
