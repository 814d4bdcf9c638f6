// Example: the public services of Jalmenex.MxProtocolCommon against one device over Modbus TCP on
// 127.0.0.1 (the device stand-in of stubs/DeviceSimulator).
//
//   mono MxProtocolExample.exe PORT [SLAVE] [PASSWORD]
//
// The stand-in starts without files, so the example first puts the sample status and archive files
// (samples/) on it, then reads them back through the services, sets and reads the time, and writes a
// firmware image (encrypted when a password is given).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Archive;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using Jalmenex.MxProtocolCommon.DataConverters;
using Jalmenex.MxProtocolCommon.Services;
using Modbus.Device;

namespace MxProtocolExample
{
    internal static class Program
    {
        // Holding registers of the time block: the example's choice (plain memory on the stand-in).
        private const ushort TimeRegister = 0x0200, TriggerRegister = 0x0210;

        /// <summary>
        /// Returns 2 when PORT is missing or not a number, 1 when any step inside the try fails,
        /// and 0 once every step has finished.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: MxProtocolExample PORT [SLAVE] [PASSWORD]");
                return 2;
            }
            // SLAVE defaults to 1 when only PORT is given.
            var slave = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
            // Stays null when no PASSWORD is given, and is passed only to WriteFirmware.
            var password = args.Length > 2 ? args[2] : null;
            // Resolved next to the executable, not the working directory, so the example finds
            // samples/ from wherever it is started.
            var samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
            try
            {
                // The TcpClient constructor connects at once, so a closed port throws here and
                // ends in the catch. The master is disposed when the block ends.
                using (var master = ModbusIpMaster.CreateIp(new TcpClient("127.0.0.1", port)))
                {
                    // Every service below is built on this one connection.
                    var connection = new ModbusConnection(slave, new MxDesCrypter());
                    // 16 registers of 2 bytes each make 32 bytes, the length given to
                    // StringConverter. Because .Result blocks, a failure arrives wrapped in an
                    // AggregateException.
                    var name = connection.ReadParameter(master, ProtocolConstants.DeviceNameRegistry, 16, new StringConverter(32)).Result;
                    Console.WriteLine($"Name register: {name}");

                    // Sorting by name fixes the address each file gets: with three files, the
                    // first in name order goes to ArchiveStartAddress, the next to +1 and the last
                    // to +2.
                    var archiveFiles = Directory.GetFiles(samples, "archive-*.csv").OrderBy(f => f).ToArray();
                    connection.WriteFile(File.ReadAllBytes(Path.Combine(samples, "status.csv")), master, ProtocolConstants.StatusFileAddress).Wait();
                    for (var i = 0; i < archiveFiles.Length; i++)
                        connection.WriteFile(File.ReadAllBytes(archiveFiles[i]), master, (ushort)(ProtocolConstants.ArchiveStartAddress + i)).Wait();
                    // The index file holds 4 zero bytes per archive file, so three archive files
                    // give 12 bytes.
                    connection.WriteFile(new byte[4 * archiveFiles.Length], master, ProtocolConstants.ArchiveIndexFileAddress).Wait();

                    Console.WriteLine("Device info:");
                    // The dictionary gives a display name to the additional parameter keyed
                    // "0010".
                    var info = new DeviceInfoService(connection).ReadInformation(master, null,
                        new System.Collections.Generic.Dictionary<string, string> { { "0010", "Digital inputs" } }).Result;
                    foreach (var p in info.MainParameters)
                        Console.WriteLine($"  {p.Name}: {p.Value} ({p.Quality})");
                    foreach (var p in info.AdditionalParameters)
                        Console.WriteLine($"  {p.Name}: {BitConverter.ToString(p.Value.ToArray())} ({p.Quality})");

                    Console.WriteLine("Archive:");
                    var entries = new ArchiveServiceVersion4(connection, new LineArchiveParser()).ReadArchive(master, null).Result;
                    foreach (var e in entries)
                        Console.WriteLine($"  {e.DateTime:yyyy-MM-dd HH:mm:ss} status {e.Status} value {e.Value.Reverse().Aggregate(0L, (a, b) => a << 8 | b)} event {e.EventCode}");

                    var timeService = new TimeServiceContainer30(connection, TimeRegister, TimeRegister, null, TriggerRegister, 4, 4, null);
                    var now = DateTime.Now;
                    // Drops the fraction of a second, so 12:00:05.730 becomes 12:00:05 and the
                    // printed time matches what is sent.
                    var time = new MxTime(now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)));
                    timeService.SetTime(master, time).Wait();
                    Console.WriteLine($"Time set: {time.DateTime:yyyy-MM-dd HH:mm:ss} (the service writes it 3 s ahead)");
                    Console.WriteLine($"Time read: {timeService.GetTime(master).Result.DateTime:yyyy-MM-dd HH:mm:ss}");

                    // A 1000-byte pattern in which i * 7 wraps at 256: i = 37 gives 259, stored as
                    // 3.
                    var firmware = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
                    Console.Write("Firmware:");
                    new FirmwareServiceVersion4(connection).WriteFirmware(master, firmware, password,
                        progressReporter: percent => Console.Write($" {percent}%")).Wait();
                    Console.WriteLine($"; {firmware.Length} bytes written to file {ProtocolConstants.FirmwareFileAddress}");
                }
                return 0;
            }
            catch (Exception e)
            {
                // .Result and .Wait wrap failures, so Flatten and GetBaseException reach the
                // innermost exception and the message names the real error.
                var error = e is AggregateException a ? a.Flatten().GetBaseException() : e;
                Console.Error.WriteLine($"error: {error.GetType().Name}: {error.Message}");
                return 1;
            }
        }

        /// <summary>
        /// The sample archive's records: one text line each, "yyyy-MM-dd HH:mm:ss;status hex;value hex;event".
        /// </summary>
        private sealed class LineArchiveParser : IArchiveParser
        {
            /// <summary>
            /// Compares Position with Length, so a newline closing the last record ends the data
            /// rather than yielding an empty record.
            /// </summary>
            public bool IsEndOfData(Stream stream) => stream.Position >= stream.Length;

            /// <summary>
            /// Reads bytes up to '\n' or the end of the stream. It trims a trailing '\r' so CRLF
            /// files parse too, and splits on ';'. A line with fewer than four fields throws
            /// IndexOutOfRangeException, and fields past the fourth are ignored.
            /// </summary>
            public object[] ReadFields(Stream stream)
            {
                var line = new MemoryStream();
                // Reading byte by byte leaves the stream just past this record's '\n', the
                // position IsEndOfData checks next.
                for (var b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                    line.WriteByte((byte)b);
                var fields = Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r').Split(';');
                return new object[]
                {
                    DateTime.ParseExact(fields[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    fields[1], fields[2], fields[3]
                };
            }
        }
    }
}
