/*
 * Feeds DeviceInfoService a made-up status file through a connection double and checks how the
 * rows are sorted. Named rows go to the main parameters as text, hex-addressed rows go to the
 * additional parameters as bytes, and malformed rows are dropped. The encoding is taken from the
 * file's first line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.DataConverters;
using Jalmenex.MxProtocolCommon.Services;
using Modbus.Device;
using Xunit;

namespace ReplicationUtility.Tests.Part002
{
    public class DeviceInfoServiceTests
    {
        /// <summary>Hands out one status file; nothing else is used by the service.</summary>
        private sealed class StatusFileConnection : IModbusConnection
        {
            private readonly byte[] _file;
            public ushort ReadRegister;
            public StatusFileConnection(byte[] file) => _file = file;

            public Task<byte[]> ReadFile(IModbusMaster master, ushort register, string password = null, CancellationToken token = default)
            {
                // Recorded so the test can check which register the status file was read from; the
                // test expects 1.
                ReadRegister = register;
                return Task.FromResult(_file);
            }

            public Task<byte[]> ReadParameter(IModbusMaster master, ushort register, ushort dataLength, CancellationToken token = default) => throw new NotSupportedException();
            public Task<T> ReadParameter<T>(IModbusMaster master, ushort register, ushort dataLength, IModbusValueConverter<T> converter, CancellationToken token = default) => throw new NotSupportedException();
            public Task WriteFile(byte[] file, IModbusMaster master, ushort register, string password = null, CancellationToken token = default, Action<int> progressReporter = null) => throw new NotSupportedException();
            public Task WriteParameter(byte[] data, IModbusMaster master, ushort register, CancellationToken token = default) => throw new NotSupportedException();
            public Task WriteParameter<T>(T data, IModbusMaster master, ushort register, IModbusValueConverter<T> converter, CancellationToken token = default) => throw new NotSupportedException();
        }

        [Theory]
        [InlineData("<?xml version=\"1.0\" encoding=\"utf-8\"?>", 65001, "Zähler-1")] // the declaration names the encoding
        [InlineData("Name;Value;Quality", 1251, "Прибор-1")] // no XML header: 1251
        public async Task ReadInformation_ParsesTheStatusFileRows(string header, int codePage, string deviceName)
        {
            // Rows end in CRLF and split on ';' into name, value and quality. The first line is a
            // header, and "broken row" has no separators, so neither appears in the result.
            var text = header + "\r\nDevice name;" + deviceName + ";OK\r\nTime;0000000A;OK\r\nUptime;12 h;Good\r\n"
                     + "1A2B;0102;Good\r\n00FF;0A;Bad\r\nbroken row\r\n";
            // The text is encoded in the code page the service is expected to detect, so a wrong
            // choice would garble "Zähler-1" or "Прибор-1".
            var connection = new StatusFileConnection(Encoding.GetEncoding(codePage).GetBytes(text));

            var info = await new DeviceInfoService(connection)
                .ReadInformation(null, null, new Dictionary<string, string> { { "1A2B", "Inputs" } });

            Assert.Equal(1, connection.ReadRegister);
            // "0000000A" is read as hex seconds since 2000-01-01, here 10 seconds, and compared as
            // that DateTime's default string.
            Assert.Equal(new[] { "Device name|" + deviceName + "|OK", "Time|" + new DateTime(2000, 1, 1, 0, 0, 10) + "|OK", "Uptime|12 h|Good" },
                         info.MainParameters.Select(p => p.Name + "|" + p.Value + "|" + p.Quality));
            // The value "0102" comes back as bytes 02-01, reversed into low byte first. The name
            // 1A2B is replaced by its label from the dictionary, while 00FF, which has no label,
            // keeps its hex name.
            Assert.Equal(new[] { "Inputs|02-01|Good", "00FF|0A|Bad" },
                         info.AdditionalParameters.Select(p => p.Name + "|" + BitConverter.ToString(p.Value.ToArray()) + "|" + p.Quality));
        }
    }
}
