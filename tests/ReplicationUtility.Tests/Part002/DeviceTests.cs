/*
 * Runs the Modbus connection and the services built on it against the device process the fixture
 * starts. There is one TCP master per test but one device for the whole class, so files and
 * registers written by one test remain for the next. Results are checked three ways: by reading
 * back over the line, by the device's files in its folder, and by the request log it prints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Archive;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using Jalmenex.MxProtocolCommon.DataConverters;
using Jalmenex.MxProtocolCommon.Services;
using Modbus;
using Modbus.Device;
using ReplicationUtility.Tests.Fixtures;
using Xunit;

namespace ReplicationUtility.Tests.Part002
{
    /// <summary>The library against the device stand-in over Modbus TCP on 127.0.0.1.</summary>
    public class DeviceTests : IClassFixture<TcpDeviceFixture>, IDisposable
    {
        private readonly TcpDeviceFixture _device;
        private readonly ModbusMaster _master;
        private readonly ModbusConnection _connection;

        public DeviceTests(TcpDeviceFixture device)
        {
            _device = device;
            // A fresh TcpClient to the fixture's port for each test; Dispose closes it through the
            // master after the test.
            _master = ModbusIpMaster.CreateIp(new TcpClient("127.0.0.1", device.Port));
            // Uses the fixture's unit address, 1 by default. The DES crypter is what encrypts
            // files sent under a password.
            _connection = new ModbusConnection(device.Address, new MxDesCrypter());
        }

        public void Dispose() => _master.Dispose();

        /// <summary>
        /// Byte i is i*13 cut to a byte; for example, byte 20 is 260 - 256 = 4. Because 13 is odd,
        /// the pattern repeats only every 256 bytes.
        /// </summary>
        private static byte[] Data(int length) => Enumerable.Range(0, length).Select(i => (byte)(i * 13)).ToArray();

        [Fact]
        public async Task Parameters_AreWrittenAndReadAsRegistersLowByteFirst()
        {
            // Sixteen registers are 32 bytes, the width of the string converter.
            Assert.Equal(_device.Name, await _connection.ReadParameter(_master, ProtocolConstants.DeviceNameRegistry, 16, new StringConverter(32)));

            // -12345 is FFFFCFC7 in four bytes, sent low byte first as C7 CF FF FF across
            // registers 0x0300 and 0x0301.
            await _connection.WriteParameter(-12345L, _master, 0x0300, new SignedConverter(4));
            // Three bytes fill register 0x0302 and half of 0x0303, so the last byte reads back as
            // 0.
            await _connection.WriteParameter(new byte[] { 1, 2, 3 }, _master, 0x0302);

            Assert.Equal(-12345L, await _connection.ReadParameter(_master, 0x0300, 2, new SignedConverter(4)));
            // Four registers from 0x0300 return both writes side by side.
            Assert.Equal(new byte[] { 0xC7, 0xCF, 0xFF, 0xFF, 1, 2, 3, 0 }, await _connection.ReadParameter(_master, 0x0300, 4));
        }

        [Fact]
        public async Task File_IsWrittenAndReadBack_WithProgressFrom0To100()
        {
            var data = Data(401);
            var progress = new List<int>();

            // The expected progress, 0 and then 33, 66 and 100, shows a first report followed by
            // three steps for the 401 bytes.
            await _connection.WriteFile(data, _master, 0x20, progressReporter: progress.Add);

            Assert.Equal(data, await _connection.ReadFile(_master, 0x20));
            Assert.Equal(new[] { 0, 33, 66, 100 }, progress);
        }

        [Fact]
        public async Task Files_UnderAPassword_AreCryptedOnTheLine_AndAWrongPasswordFails()
        {
            using (var device = TcpDeviceFixture.Start(password: "secret"))
            using (var master = ModbusIpMaster.CreateIp(new TcpClient("127.0.0.1", device.Port)))
            {
                var data = Data(250);

                await _connection.WriteFile(data, master, 0x21, "secret");

                // 0x21 is file 33 in the device's folder. Its content equals the plain data, so
                // the encryption used on the line is removed on the device side.
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(device.Folder, "33.bin")));
                // With the right password, the password file reads back as the password's ASCII
                // bytes.
                Assert.Equal(Encoding.ASCII.GetBytes("secret"), await _connection.ReadFile(master, ProtocolConstants.PasswordFileAddress, "secret"));
                // A wrong password makes the device refuse the write with a SlaveException. On a
                // read, the answer fails to decrypt and throws a CryptographicException.
                await Assert.ThrowsAsync<SlaveException>(() => _connection.WriteFile(data, master, 0x22, "wrong"));
                await Assert.ThrowsAsync<CryptographicException>(() => _connection.ReadFile(master, ProtocolConstants.PasswordFileAddress, "wrong"));
            }
        }

        /// <summary>Records of one text line each: "yyyy-MM-dd HH:mm:ss;status;value;event".</summary>
        private sealed class LineParser : IArchiveParser
        {
            public bool IsEndOfData(Stream stream) => stream.Position >= stream.Length;

            public object[] ReadFields(Stream stream)
            {
                var line = new List<byte>();
                // Reads up to '\n' or the end of the stream; the newline is consumed and never
                // becomes part of a field.
                for (var b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte()) line.Add((byte)b);
                var fields = Encoding.ASCII.GetString(line.ToArray()).Split(';');
                return new object[] { DateTime.ParseExact(fields[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), fields[1], fields[2], fields[3] };
            }
        }

        [Fact]
        public async Task Archive_IsReadFileByFile_SkippingAFileTheDeviceRefuses()
        {
            // Files at the start address and two after it get data, while the one between them is
            // never written.
            await _connection.WriteFile(new byte[12], _master, ProtocolConstants.ArchiveIndexFileAddress); // three files
            await _connection.WriteFile(Encoding.ASCII.GetBytes("2024-05-01 08:00:00;0A;00C8;START\n"), _master, ProtocolConstants.ArchiveStartAddress);
            await _connection.WriteFile(Encoding.ASCII.GetBytes("2024-05-01 09:00:00;01;1234;STOP\n"), _master, ProtocolConstants.ArchiveStartAddress + 2);

            var entries = await new ArchiveServiceVersion4(_connection, new LineParser()).ReadArchive(_master, null);

            // Status and value arrive as hex text. "0A" becomes 10, and "00C8" and "1234" become
            // the bytes C8-00 and 34-12, low byte first.
            Assert.Equal(new[] { "2024-05-01 08:00:00|10|C8-00|START", "2024-05-01 09:00:00|1|34-12|STOP" },
                         entries.Select(e => $"{e.DateTime:yyyy-MM-dd HH:mm:ss}|{e.Status}|{BitConverter.ToString(e.Value.ToArray())}|{e.EventCode}"));
            // The device logged a read of the unwritten middle file, so the service asked for it
            // and went on after it was refused.
            Assert.Contains(_device.Output, line => line.Contains("read file " + (ProtocolConstants.ArchiveStartAddress + 1)));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(180)] // the device keeps UTC and its zone's offset in minutes
        public async Task Time_SetIsReadBack_ThreeSecondsAhead(int? zoneMinutes)
        {
            var zone = zoneMinutes == null ? null
                : TimeZoneInfo.CreateCustomTimeZone("test", TimeSpan.FromMinutes(zoneMinutes.Value), "test", "test");
            // Without a zone address the zone is neither read nor written, though its size is given.
            var service = new TimeServiceContainer30(_connection, 0x0400, 0x0400, zoneMinutes == null ? (ushort?)null : 0x0402, 0x0410, 4, 4, 2);
            var time = new DateTime(2024, 5, 1, 8, 0, 0);

            var set = service.SetTime(_master, new MxTime(time, zone));
            // Racing SetTime against a 10-second delay turns a hang into a failed assertion
            // instead of a stuck test.
            Assert.Same(set, await Task.WhenAny(set, Task.Delay(10000)));
            await set;
            var read = await service.GetTime(_master);

            // The time read back is three seconds past the one set. The zone offset comes back as
            // set, or as zero when no zone address is given.
            Assert.Equal(time.AddSeconds(3), read.DateTime);
            Assert.Equal(TimeSpan.FromMinutes(zoneMinutes ?? 0), read.TimeZoneOffset.BaseUtcOffset);
            // Register 0x0410, given to the service, holds 1 after the set.
            Assert.Equal(1UL, await _connection.ReadParameter(_master, 0x0410, 1, new UnsignedConverter(1)));
        }

        [Fact]
        public async Task Firmware_LandsInItsFileWithLongTimeouts()
        {
            var firmware = Data(650);

            await new FirmwareServiceVersion4(_connection).WriteFirmware(_master, firmware);

            Assert.Equal(firmware, File.ReadAllBytes(Path.Combine(_device.Folder, ProtocolConstants.FirmwareFileAddress + ".bin")));
            // After the firmware write, the master's read timeout is left at 20000 ms.
            Assert.Equal(20000, _master.Transport.ReadTimeout);
        }
    }
}
