// Stand-in for the outside transport library: the parameter protocol's frames.
//
// A frame is printable ASCII: '#', the address (hex, one digit per four bits of the address width),
// 'R' or 'W' (lower case when an index follows), the parameter hash (4 hex), the index (4 hex, only
// for an indexed parameter), the data
// length (2 hex), the data (2 hex a byte), the checksum (2 hex: the sum of every byte after '#' up to
// here, modulo 256) and the end byte 13. An answer has the same layout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TransportLevel
{
    [Serializable]
    public class JalmenexProtocol
    {
        public const byte StartByte = (byte)'#';
        public const byte EndByte = 13;

        private readonly int _addressBits;

        public JalmenexProtocol(int addressBits)
        {
            if (addressBits <= 0 || addressBits > 32) throw new ArgumentOutOfRangeException(nameof(addressBits));
            _addressBits = addressBits;
        }

        private int AddressDigits => (_addressBits + 3) / 4;

        public IList<byte> CodeInData(ushort hash, object value, bool hasIndex, int index, int address,
            IValueConverter valueConverter, ReadWriteMode mode = ReadWriteMode.Read)
        {
            if (address < 0 || (_addressBits < 32 && address >= 1L << _addressBits))
                throw new ArgumentOutOfRangeException(nameof(address));
            var data = mode == ReadWriteMode.Write ? valueConverter.ConvertFrom(value) : new byte[0];
            return Code(address, mode == ReadWriteMode.Write ? 'W' : 'R', hash, hasIndex ? index : -1, data);
        }

        /// <summary>
        /// Builds a frame; the device stand-in answers with it too.
        /// </summary>
        public IList<byte> Code(int address, char flag, ushort hash, int index, byte[] data)
        {
            if (data.Length > 255) throw new ArgumentOutOfRangeException(nameof(data));
            var body = new StringBuilder();
            body.Append(address.ToString("X" + AddressDigits, CultureInfo.InvariantCulture))
                .Append(index >= 0 ? char.ToLowerInvariant(flag) : char.ToUpperInvariant(flag))
                .Append(hash.ToString("X4", CultureInfo.InvariantCulture));
            if (index >= 0) body.Append(((ushort)index).ToString("X4", CultureInfo.InvariantCulture));
            body.Append(data.Length.ToString("X2", CultureInfo.InvariantCulture));
            foreach (var b in data) body.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            var bytes = Encoding.ASCII.GetBytes(body.ToString());
            var frame = new List<byte> { StartByte };
            frame.AddRange(bytes);
            frame.AddRange(Encoding.ASCII.GetBytes(Checksum(bytes).ToString("X2", CultureInfo.InvariantCulture)));
            frame.Add(EndByte);
            return frame;
        }

        /// <summary>
        /// Checks an answer to the parameter with this hash and returns its data.
        /// </summary>
        public byte[] DecodeOutData(IList<byte> answer, ushort hash, bool hasIndex)
        {
            var frame = Decode(answer);
            if (frame.Hash != hash) throw new InvalidDataException("The answer is for another parameter.");
            return frame.Data;
        }

        /// <summary>
        /// Parses a frame, checking its layout and checksum.
        /// </summary>
        public JalmenexFrame Decode(IList<byte> frame)
        {
            if (frame == null || frame.Count < 2 || frame[0] != StartByte || frame[frame.Count - 1] != EndByte)
                throw new InvalidDataException("Not a parameter protocol frame.");
            var text = Encoding.ASCII.GetString(frame.Skip(1).Take(frame.Count - 2).ToArray());
            var position = 0;
            string Take(int count)
            {
                if (position + count > text.Length) throw new InvalidDataException("The frame is too short.");
                var part = text.Substring(position, count);
                position += count;
                return part;
            }
            int Hex(string s) => int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v)
                ? v : throw new InvalidDataException("Bad hex digits in the frame.");

            var result = new JalmenexFrame { Address = Hex(Take(AddressDigits)), Flag = Take(1)[0], Hash = (ushort)Hex(Take(4)) };
            result.Index = char.IsLower(result.Flag) ? Hex(Take(4)) : -1;
            result.Flag = char.ToUpperInvariant(result.Flag);
            var length = Hex(Take(2));
            result.Data = Enumerable.Range(0, length).Select(_ => (byte)Hex(Take(2))).ToArray();
            var sum = Checksum(Encoding.ASCII.GetBytes(text.Substring(0, position)));
            if (Hex(Take(2)) != sum || position != text.Length) throw new InvalidDataException("Bad frame checksum.");
            return result;
        }

        private static byte Checksum(IEnumerable<byte> bytes) => (byte)bytes.Aggregate(0, (sum, b) => sum + b);
    }

    /// <summary>
    /// A decoded frame.
    /// </summary>
    public class JalmenexFrame
    {
        public int Address { get; set; }
        public char Flag { get; set; }
        public ushort Hash { get; set; }
        public int Index { get; set; }
        public byte[] Data { get; set; }
    }
}
