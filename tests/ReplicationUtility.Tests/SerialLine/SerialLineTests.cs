/*
 * Exercises the two serial protocols directly at 115200 baud against the device on the shared
 * serial line. One test reads the device name as a text parameter through the request/response
 * layer; the other reads it from Modbus registers over RTU. Both compare the result with the name
 * the fixture exposes, using the fixture's address.
 */
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Expressions.Commands;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using Jalmenex.MxProtocolCommon.DataConverters;
using Modbus.Device;
using ReplicationUtility.Tests.Fixtures;
using TransportLevel;
using Xunit;

namespace ReplicationUtility.Tests.SerialLine
{
    /// <summary>The first commit's serial jobs over COM3, against the device stand-in on the other end of the line.</summary>
    [Collection(SerialLineCollection.Name)]
    public class SerialLineTests
    {
        private readonly SerialLineFixture _line;

        public SerialLineTests(SerialLineFixture line) => _line = line;

        [Fact]
        public async Task ReadAndCheckParameter_ReadsDeviceNameByJalmenex()
        {
            // A plain SynchronizationContext is installed for the command, and the previous one is
            // restored in the outer finally, so later tests see their own context unchanged.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                var communication = new RequestResponseCommunication(new SerialPort(SerialLineFixture.PortName, 115200) { ReadTimeout = 2000 });
                // Opened here and closed in the inner finally, so the port is released even when
                // the check throws.
                communication.OpenPort();
                try
                {
                    var parameter = new JalmenexParameter("dev", new TextConverter());
                    // The allowed values hold only the fixture's name, so any other name read back
                    // fails the command.
                    await new ReadAndCheckParameterCommand(parameter, new[] { _line.Name }, "wrong device")
                        .ExecuteAsync(communication, new JalmenexProtocol(8), _line.Address);
                    Assert.Equal(_line.Name, parameter.Value);
                }
                finally
                {
                    communication.ClosePort();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public async Task ModbusConnection_ReadsDeviceNameOverRtu()
        {
            using (var port = new SerialPort(SerialLineFixture.PortName, 115200))
            {
                port.Open();
                // The master wraps the port opened above, and the using block disposes that port
                // at the end.
                var master = ModbusSerialMaster.CreateRtu(port);
                var name = await new ModbusConnection(_line.Address, new MxDesCrypter())
                    .ReadParameter(master, ProtocolConstants.DeviceNameRegistry, 16, new StringConverter(32));
                Assert.Equal(_line.Name, name);
            }
        }
    }
}
