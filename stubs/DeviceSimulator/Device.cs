// Stand-in for a controller (a device is not rebuilt here): its Modbus registers and files, and its
// parameter table on the Jalmenex protocol. Shared by the TCP and the serial line; one request at a time.
//
// Modbus follows the convention written at the top of stubs/Modbus/EnronFileExtensions.cs: function 3/16 on
// holding registers (name at 0xF000, firmware version at 0xF010, 16 registers each, two bytes a register low
// byte first, code page 1251, zero padded; every other register is plain memory), function 20/21 on files kept
// as <number>.bin in the folder. The password file is served encrypted with MxDesCrypter under the device's
// password (its plain content is <16>.bin, or the password itself when that file is absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Cryptography;
using TransportLevel;

namespace DeviceSimulator
{
    internal sealed class Device
    {
        private const int RecordSize = 200;
        private const byte IllegalFunction = 1, IllegalDataAddress = 2, IllegalDataValue = 3, DeviceFailure = 4;

        private readonly object _sync = new object();
        private readonly ushort[] _registers = new ushort[0x10000];
        private readonly Dictionary<ushort, List<byte>> _pendingWrites = new Dictionary<ushort, List<byte>>();
        private readonly Dictionary<ushort, KeyValuePair<string, byte[]>> _parameters = new Dictionary<ushort, KeyValuePair<string, byte[]>>();
        private readonly MxDesCrypter _crypter = new MxDesCrypter();
        private readonly string _folder;
        private readonly string _password;

        public Device(byte address, string name, string version, string password, string folder, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            Address = address;
            _password = password;
            _folder = folder;
            Directory.CreateDirectory(folder);
            PutString(ProtocolConstants.DeviceNameRegistry, name);
            PutString(ProtocolConstants.DeviceFirmwareVerRegistry, version);
            foreach (var parameter in new[] { Pair("dev", name), Pair("ver", version) }.Concat(parameters))
                _parameters[JalmenexParameter.ComputeHash(parameter.Key)] =
                    new KeyValuePair<string, byte[]>(parameter.Key, Encoding.ASCII.GetBytes(parameter.Value));
        }

        public byte Address { get; }

        private static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);

        private void PutString(int register, string value)
        {
            var bytes = Encoding.GetEncoding(1251).GetBytes(value ?? "");
            Array.Resize(ref bytes, 32);
            for (var i = 0; i < 16; i++)
                _registers[register + i] = (ushort)(bytes[2 * i] | bytes[2 * i + 1] << 8);
        }

        /// <summary>Answers one request PDU (function code first) with a response PDU.</summary>
        public byte[] Process(byte[] pdu)
        {
            lock (_sync)
            {
                try
                {
                    switch (pdu[0])
                    {
                        case 3: return ReadRegisters(pdu);
                        case 16: return WriteRegisters(pdu);
                        case 20: return ReadFileRecord(pdu);
                        case 21: return WriteFileRecord(pdu);
                        default:
                            Program.Log($"fc{pdu[0]}: illegal function");
                            return Fail(pdu, IllegalFunction);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    Program.Log($"fc{pdu[0]}: request too short");
                    return Fail(pdu, IllegalDataValue);
                }
            }
        }

        private static byte[] Fail(byte[] pdu, byte code) => new[] { (byte)(pdu[0] | 0x80), code };

        private static ushort Word(byte[] pdu, int offset) => (ushort)(pdu[offset] << 8 | pdu[offset + 1]);

        private byte[] ReadRegisters(byte[] pdu)
        {
            int start = Word(pdu, 1), count = Word(pdu, 3);
            Program.Log($"fc3 0x{start:X4} x{count}");
            if (count < 1 || count > 125) return Fail(pdu, IllegalDataValue);
            if (start + count > _registers.Length) return Fail(pdu, IllegalDataAddress);
            var response = new List<byte> { 3, (byte)(2 * count) };
            for (var i = start; i < start + count; i++)
                response.AddRange(new[] { (byte)(_registers[i] >> 8), (byte)_registers[i] });
            return response.ToArray();
        }

        private byte[] WriteRegisters(byte[] pdu)
        {
            int start = Word(pdu, 1), count = Word(pdu, 3);
            Program.Log($"fc16 0x{start:X4} x{count}");
            if (count < 1 || count > 123 || pdu[5] != 2 * count || pdu.Length < 6 + 2 * count) return Fail(pdu, IllegalDataValue);
            if (start + count > _registers.Length) return Fail(pdu, IllegalDataAddress);
            for (var i = 0; i < count; i++)
                _registers[start + i] = Word(pdu, 6 + 2 * i);
            return pdu.Take(5).ToArray();
        }

        private string FilePath(ushort number) => Path.Combine(_folder, number + ".bin");

        private byte[] ReadFileRecord(byte[] pdu)
        {
            ushort number = Word(pdu, 3), record = Word(pdu, 5);
            int length = Math.Min(Word(pdu, 7), (ushort)RecordSize);
            Program.Log($"read file {number} record {record}");
            // This accepts a single sub-request only (byte count 7, reference type 6), and the
            // Modbus standard lets one function 20 request carry several. Record number and length
            // count bytes in records of RecordSize here, where the standard counts 16-bit
            // registers.
            if (pdu[1] != 7 || pdu[2] != 6) return Fail(pdu, IllegalDataValue);
            var path = FilePath(number);
            byte[] file;
            if (number == ProtocolConstants.PasswordFileAddress)
                file = _crypter.Encrypt(File.Exists(path) ? File.ReadAllBytes(path) : Encoding.GetEncoding(1251).GetBytes(_password ?? ""), _password);
            else if (File.Exists(path))
                file = File.ReadAllBytes(path);
            else
                return Fail(pdu, IllegalDataAddress);
            var data = file.Skip(record * RecordSize).Take(length).ToArray();
            return new byte[] { 20, (byte)(data.Length + 2), (byte)(data.Length + 1), 6 }.Concat(data).ToArray();
        }

        private byte[] WriteFileRecord(byte[] pdu)
        {
            ushort number = Word(pdu, 3), record = Word(pdu, 5), length = Word(pdu, 7);
            var refType = pdu[2];
            // Function 21 likewise takes one sub-request whose length counts bytes, not registers
            // as in the Modbus standard. Reference type 7 is also accepted here, while the
            // standard allows only 6.
            if (pdu[1] != 7 + length || pdu.Length < 9 + length || length > RecordSize || (refType != 6 && refType != 7))
                return Fail(pdu, IllegalDataValue);
            if (record == 0) _pendingWrites[number] = new List<byte>();
            if (!_pendingWrites.TryGetValue(number, out var pending) || pending.Count != record * RecordSize)
            {
                Program.Log($"write file {number} record {record}: out of order");
                return Fail(pdu, IllegalDataAddress);
            }
            pending.AddRange(pdu.Skip(9).Take(length));
            if (length == RecordSize)
            {
                Program.Log($"write file {number} record {record}");
                return pdu.Take(9 + length).ToArray();
            }

            _pendingWrites.Remove(number);
            var content = pending.ToArray();
            if (refType == 7)
            {
                try
                {
                    content = _crypter.Decrypt(content, _password);
                }
                catch (Exception e)
                {
                    Program.Log($"write file {number} ({pending.Count} bytes, crypted): decryption failed: {e.GetType().Name}");
                    return Fail(pdu, DeviceFailure);
                }
            }
            File.WriteAllBytes(FilePath(number), content);
            Program.Log($"write file {number} ({content.Length} bytes{(refType == 7 ? ", decrypted" : "")})");
            return pdu.Take(9 + length).ToArray();
        }

        /// <summary>Answers one Jalmenex frame, or returns null for a frame the device stays silent on.</summary>
        public IList<byte> ProcessJalmenex(byte[] frame)
        {
            // The address width is not in the frame: its hex digits run up to the R/W flag.
            var digits = frame.Skip(1).TakeWhile(b => Uri.IsHexDigit((char)b)).Count();
            JalmenexFrame request;
            JalmenexProtocol protocol;
            try
            {
                protocol = new JalmenexProtocol(digits * 4);
                request = protocol.Decode(frame);
            }
            catch (Exception e) when (e is InvalidDataException || e is ArgumentException)
            {
                Program.Log($"jalmenex bad frame: {e.Message}");
                return null;
            }
            lock (_sync)
            {
                if (request.Address != Address || !_parameters.TryGetValue(request.Hash, out var parameter))
                {
                    Program.Log($"jalmenex {request.Flag} to {request.Address} hash 0x{request.Hash:X4}: no answer");
                    return null;
                }
                if (request.Flag == 'W')
                {
                    parameter = new KeyValuePair<string, byte[]>(parameter.Key, request.Data);
                    _parameters[request.Hash] = parameter;
                    Program.Log($"jalmenex W {parameter.Key}={Encoding.ASCII.GetString(request.Data)}");
                }
                else
                    Program.Log($"jalmenex R {parameter.Key}");
                return protocol.Code(request.Address, request.Flag, request.Hash, request.Index, parameter.Value);
            }
        }
    }
}
