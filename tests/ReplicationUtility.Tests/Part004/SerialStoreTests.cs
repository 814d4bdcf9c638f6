/*
 * Drives the program's store and file-write services over a serial port whose far end is the
 * shared serial-line fixture, then checks what the fixture logged and saved. The fixture's Output
 * log accumulates across tests, so the first test records its length up front and inspects only
 * the lines added after it. The tests cover an ordered command run with progress reporting, a
 * password-gated Modbus file write, cancelled file transfers and polling that identifies the
 * device. Each of them asserts that the serial port is closed once the service returns.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Expressions;
using Expressions.Commands;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using Modbus;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.ApplicationLayer.Series200;
using ReplicationUtilite.Factories;
using ReplicationUtilite.Infrastructure.Details;
using ReplicationUtilite.InfrastructureLayer.ContainersVer2;
using ReplicationUtility.Tests.Fixtures;
using TransportLevel;
using Xunit;

namespace ReplicationUtility.Tests.Part004
{
    /// <summary>
    /// Writing over the serial line to the device stand-in: the parameter-protocol store and Modbus files.
    /// </summary>
    [Collection(SerialLineCollection.Name)]
    public class SerialStoreTests
    {
        /// <summary>
        /// Shared through the xUnit collection, so these tests and SerialLineTests run one at a
        /// time against the same line instead of in parallel.
        /// </summary>
        private readonly SerialLineFixture _line;

        public SerialStoreTests(SerialLineFixture line) => _line = line;

        /// <summary>
        /// Read commands below get a null value, and write commands get the value to send.
        /// </summary>
        private static JalmenexParameter Text(string name, string value) =>
            new JalmenexParameter(name, new TextConverter()) { Value = value };

        /// <summary>
        /// With "MX-SIM" all four commands pass, so done is 4. With "OTHER" the device-name check
        /// at index 2 fails, so two commands finish (done = 2) and the run throws at the third.
        /// </summary>
        [Theory]
        [InlineData("MX-SIM", 4)]
        [InlineData("OTHER", 2)]
        public async Task StoreRunsTheCommandsInOrderAndStopsAtTheFirstFailure(string expectedName, int done)
        {
            // The writes give the stand-in's parameters their own values, so the line stays as it was.
            var project = new FakeProject
            {
                Commands =
                {
                    new WriteParameterCommand(Text("ver", "1.0"), "ver not written"),
                    new ReadAndCheckParameterCommand(Text("ver", null), new[] { "1.0" }, "wrong version"),
                    new ReadAndCheckParameterCommand(Text("dev", null), new[] { expectedName }, "wrong device"),
                    new WriteParameterWithoutAnswerCommand(Text("dev", "MX-SIM"), "dev not written"),
                }
            };
            var presenter = new FakePresenter();
            // Output is the fixture's cumulative log, and its current length marks where this
            // test's requests begin.
            var start = _line.Output.Length;
            using (var serialPort = new SerialPort(SerialLineFixture.PortName) { ReadTimeout = 1000, BaudRate = 9600 })
            using (var transmitter = new TransmitterLazySingleton(serialPort))
            {
                // The task is held unawaited so that it can either be awaited or handed to
                // ThrowsAsync, depending on the case.
                var store = new StoreProjectToDeviceService(project, new Device(16), presenter, new SynchronizationContext())
                    .StoreByJalmenex(transmitter.GetInstance(), CancellationToken.None);

                // When done equals the command count (4), the run must complete. Otherwise it must
                // fail with the failing check's message, here the device-name check.
                if (done == project.Commands.Count)
                    await store;
                else
                    Assert.Equal("wrong device", (await Assert.ThrowsAsync<InvalidOperationException>(() => store)).Message);
                // The store has already closed the port, whether it finished or threw, before the
                // using blocks dispose it.
                Assert.False(serialPort.IsOpen);
            }

            // The maximum is the full command count even when the run stops early.
            Assert.Equal(project.Commands.Count, presenter.ProgressMaxValue);
            // Progress starts at 0 and gains one per finished command, so for done = 2 it reads 0,
            // 1, 2.
            Assert.Equal(Enumerable.Range(0, done + 1), presenter.Progress);
            // Only lines with the protocol prefix count as requests. The failing read of dev is
            // still sent, so done + 1 requests are expected: for done = 2 these are W ver, R ver
            // and R dev.
            var requests = _line.Output.Skip(start).Where(line => line.StartsWith("jalmenex")).ToArray();
            Assert.Equal(new[] { "jalmenex W ver=1.0", "jalmenex R ver", "jalmenex R dev", "jalmenex W dev=MX-SIM" }.Take(done + 1),
                requests);
        }

        [Theory]
        [InlineData("secret", true)]
        [InlineData("wrong", false)]
        public async Task TheUserProgramIsWrittenOnlyWithTheDevicesPassword(string password, bool written)
        {
            // The 450 values 0..449 wrap when cast to byte, so the contents repeat after 256
            // bytes.
            var project = new FakeProject { UserProgram = Enumerable.Range(0, 450).Select(i => (byte)i).ToArray() };
            // Restarts the line's fixture so that it requires a device password, which only the
            // first case supplies.
            using (_line.Restart(password: "secret"))
            using (var serialPort = new SerialPort(SerialLineFixture.PortName) { ReadTimeout = 1000, BaudRate = 9600 })
            using (var master = await new ModbusMasterFactory(serialPort).CreateByDevice(new Device(16), CancellationToken.None))
            {
                // Held unawaited so that each case can either await it or expect a SlaveException
                // from it.
                var write = new WriteFileByModbusService(project).WriteUserProgram(master,
                    new SerialPortConnection(new ModbusConnection(1, new MxDesCrypter()), serialPort), password,
                    new FakePresenter(), CancellationToken.None);

                if (written)
                {
                    await write;
                    // The fixture saves each written file under its number, and the user program
                    // lands in 65520.
                    Assert.Equal(project.UserProgram, System.IO.File.ReadAllBytes(System.IO.Path.Combine(_line.Folder, "65520.bin")));
                }
                else
                    await Assert.ThrowsAsync<SlaveException>(() => write);
                // The port is closed on the failing path too.
                Assert.False(serialPort.IsOpen);
            }
        }

        [Fact]
        public async Task ACancelledFileTransferStillClosesThePort()
        {
            using (var serialPort = new SerialPort(SerialLineFixture.PortName) { ReadTimeout = 1000, BaudRate = 9600 })
            using (var master = await new ModbusMasterFactory(serialPort).CreateByDevice(new Device(16), CancellationToken.None))
            using (var cancelled = new CancellationTokenSource())
            {
                // The token is cancelled before either call, so neither transfer can complete
                // normally, and only the port's state afterwards is checked.
                cancelled.Cancel();
                var connection = new SerialPortConnection(new ModbusConnection(1, new MxDesCrypter()), serialPort);

                // ReadFile may fail with any exception type here, while WriteFile below must
                // surface the cancellation itself.
                await Assert.ThrowsAnyAsync<Exception>(() => connection.ReadFile(master, 65520, null, cancelled.Token));
                Assert.False(serialPort.IsOpen);
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => connection.WriteFile(new byte[10], master, 65520, null, cancelled.Token));
                Assert.False(serialPort.IsOpen);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public async Task PollingVerifiesTheDeviceOnThePresentersPort(int containersVersion)
        {
            // Both container versions must end with the device identified and Next enabled.
            var project = new FakeProject { ContainersVersion = containersVersion };
            // The SerialPort below is created without a port name, and the presenter supplies the
            // one to poll.
            var presenter = new FakePresenter { PortName = SerialLineFixture.PortName };
            var device = new Device(16);
            using (var serialPort = new SerialPort { ReadTimeout = 1000, BaudRate = 9600 })
            {
                await Polling.UntilNextEnabled(project, presenter, device, serialPort);

                Assert.True(presenter.NextButtonEnabled);
                // The fixture reports the name MX-SIM and the version 1.0.
                Assert.Equal(new ReplicationUtilite.DomainLayer.DeviceIdentification("MX-SIM", "1.0"), device.Identification);
                Assert.False(serialPort.IsOpen);
            }
        }
    }
}
