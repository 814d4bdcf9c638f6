// Stand-in for the file transfer extensions used with NModbus (namespace Modbus.Extensions.Enron),
// written for this project. The device stand-in (stubs/DeviceSimulator) follows the same convention:
//
// Files (own convention of this stand-in, function 20 read file record / 21 write file record), one sub-request a frame:
// - A file is a byte array carried in records of 200 bytes: record n holds bytes [200n, 200n+200).
// - The record length field carries the length IN BYTES (not registers); bytes may be odd.
// - Read (fc 20): request = 20, byteCount(7), refType 6, fileNumber(2, BE), recordNumber(2, BE), recordLength(2, BE = 200).
//   Response = 20, respDataLength, subRespLength(1 + n), refType 6, n data bytes (n <= 200). The master reads record
//   0, 1, 2, ... and stops at the first record shorter than 200 bytes (possibly 0 bytes); the file is the concatenation.
//   A file that doesn't exist: exception code 2 (illegal data address).
// - Write (fc 21): request = 21, requestDataLength(7 + n), refType (6 plain, 7 = data is encrypted with MxDesCrypter),
//   fileNumber(2), recordNumber(2), recordLength(2 = n), n data bytes. Response echoes the request. Records are sent in order
//   0..k; the last is shorter than 200 bytes (a 0-byte record when the size is a multiple of 200) and ends the file: on it
//   the device stores the file (for refType 7 it first decrypts with its own password via MxDesCrypter and answers
//   exception code 4 (slave device failure) when decryption fails; it stores the plain content).
//   Progress reported by the master: percent 0..100 (0 at start, 100 after the last record).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;

namespace Modbus.Extensions.Enron
{
    public static class EnronFileExtensions
    {
        public const int RecordSize = 200;
        private const byte PlainReference = 6;
        private const byte CryptedReference = 7;

        /// <summary>Reads a whole file record by record (function 20).</summary>
        public static Task<byte[]> ReadFileRecordAsync(this IModbusMaster master, byte slaveAddress, ushort fileNumber,
            CancellationToken token = default)
        {
            var modbusMaster = AsModbusMaster(master);
            return Task.Run(() =>
            {
                var file = new List<byte>();
                for (ushort record = 0; ; record++)
                {
                    token.ThrowIfCancellationRequested();
                    var response = modbusMaster.Execute(slaveAddress, new byte[]
                    {
                        20, 7, PlainReference, Hi(fileNumber), Lo(fileNumber), Hi(record), Lo(record), 0, RecordSize
                    });
                    var dataLength = response.Length < 4 ? -1 : response[2] - 1;
                    if (dataLength < 0 || dataLength > RecordSize || response.Length != 4 + dataLength)
                        throw new IOException("Malformed read file record response.");
                    file.AddRange(response.Skip(4));
                    if (dataLength < RecordSize)
                        return file.ToArray();
                }
            }, token);
        }

        /// <summary>Writes a whole file record by record (function 21), reporting progress in percent.</summary>
        public static Task WriteFileRecordAsync(this IModbusMaster master, byte slaveAddress, ushort fileNumber, byte[] data,
            CancellationToken token = default, Action<int> progressReporter = null)
        {
            return WriteFile(AsModbusMaster(master), slaveAddress, fileNumber, data, PlainReference, token, progressReporter);
        }

        /// <summary>Same transfer, marking the data as encrypted for the device to decrypt.</summary>
        public static Task WriteCryptedFileAsync(this ModbusMaster master, byte slaveAddress, ushort fileNumber, byte[] data,
            CancellationToken token = default, Action<int> progressReporter = null)
        {
            return WriteFile(master, slaveAddress, fileNumber, data, CryptedReference, token, progressReporter);
        }

        private static Task WriteFile(ModbusMaster master, byte slaveAddress, ushort fileNumber, byte[] data,
            byte reference, CancellationToken token, Action<int> progressReporter)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            return Task.Run(() =>
            {
                var records = data.Length / RecordSize + 1;
                progressReporter?.Invoke(0);
                for (var record = 0; record < records; record++)
                {
                    token.ThrowIfCancellationRequested();
                    var chunk = data.Skip(record * RecordSize).Take(RecordSize).ToArray();
                    var request = new byte[]
                    {
                        21, (byte)(7 + chunk.Length), reference, Hi(fileNumber), Lo(fileNumber),
                        Hi((ushort)record), Lo((ushort)record), 0, (byte)chunk.Length
                    }.Concat(chunk).ToArray();
                    var response = master.Execute(slaveAddress, request);
                    if (!response.SequenceEqual(request))
                        throw new IOException("The write file record response does not echo the request.");
                    progressReporter?.Invoke((record + 1) * 100 / records);
                }
            }, token);
        }

        private static ModbusMaster AsModbusMaster(IModbusMaster master) =>
            master as ModbusMaster ?? throw new ArgumentException("File transfers need a ModbusMaster.", nameof(master));

        private static byte Hi(ushort value) => (byte)(value >> 8);
        private static byte Lo(ushort value) => (byte)value;
    }
}
