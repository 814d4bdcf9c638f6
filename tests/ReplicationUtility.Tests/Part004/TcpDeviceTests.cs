/*
 * Runs device verification, polling and the whole program-writing chain against a fixture device
 * reached over Modbus TCP on the loopback address. Each test starts its own fixture on its own
 * port and points a Device at it through OnTcp. The project, presenter, master factory and
 * connection are instance fields, so xUnit gives every test fresh ones. Results are checked on the
 * Device's identification, the presenter's state and progress, and the files the fixture saved
 * under their numbers.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Expressions;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Infrastructure.Details;
using ReplicationUtilite.InfrastructureLayer.ContainersVer2;
using ReplicationUtility.Tests.Fixtures;
using Xunit;

namespace ReplicationUtility.Tests.Part004
{
    /// <summary>
    /// Verification, polling and writing against the device stand-in on Modbus TCP.
    /// </summary>
    public class TcpDeviceTests
    {
        private readonly FakeProject _project = new FakeProject();
        private readonly FakePresenter _presenter = new FakePresenter();
        /// <summary>
        /// The factory gets an unopened SerialPort, while every device passed to it in these tests
        /// is an Ethernet device.
        /// </summary>
        private readonly ModbusMasterFactory _masterFactory = new ModbusMasterFactory(new SerialPort());
        private readonly ModbusConnection _connection = new ModbusConnection(1, new MxDesCrypter());

        /// <summary>
        /// The port comes from the fixture, so each started fixture is reached at its own endpoint.
        /// </summary>
        private static Device OnTcp(TcpDeviceFixture standIn) =>
            new Device(16) { ConnectionType = ConnectionType.Ethernet, IpAddress = "127.0.0.1", IpPort = standIn.Port };

        /// <summary>
        /// Cases: no device password with an empty entry passes; a matching password passes and
        /// sets IsPasswordAccess; a wrong password fails with the PasswordIsWrong text; another
        /// device name fails with the DeviceWasNotDefined text.
        /// </summary>
        [Theory]
        [InlineData("MX-SIM", null, "", null)]
        [InlineData("MX-SIM", "secret", "secret", null)]
        [InlineData("MX-SIM", "secret", "wrong", "PasswordIsWrong")]
        [InlineData("OTHER", null, "", "DeviceWasNotDefined")]
        public async Task VerificationAcceptsOnlyTheProjectsDeviceWithItsPassword(string name, string? password,
            string entered, string? error)
        {
            using (var standIn = TcpDeviceFixture.Start(name, password: password))
            {
                var device = OnTcp(standIn);
                _presenter.Password = entered;
                var service = new VerifyDeviceService(_project, new ReadDeviceIdentificationService(),
                    new ReadJalmenexDeviceIdentificationService());

                using (var master = await _masterFactory.CreateByDevice(device, CancellationToken.None))
                {
                    var verify = service.VerifyByModbus(device, master, _connection, new CheckDevicePasswordService(),
                        _presenter, CancellationToken.None);
                    if (error == null)
                    {
                        await verify;
                        Assert.Equal(new DeviceIdentification("MX-SIM", "1.0"), device.Identification);
                        // Password access is reported only when the device has a password.
                        Assert.Equal(password != null, _presenter.IsPasswordAccess);
                    }
                    else
                    {
                        // Messages are compared with the project's text for the key, and a failed
                        // verification leaves Identification null.
                        Assert.Equal(FakeProject.Text(error), (await Assert.ThrowsAnyAsync<Exception>(() => verify)).Message);
                        Assert.Null(device.Identification);
                    }
                }
            }
        }

        [Fact]
        public async Task PollingEnablesNextOnceTheDeviceIsVerifiedAndStopsWhenCancelled()
        {
            using (var standIn = TcpDeviceFixture.Start())
            {
                var device = OnTcp(standIn);

                // An unopened SerialPort is passed because the device is reached over Ethernet.
                await Polling.UntilNextEnabled(_project, _presenter, device, new SerialPort());

                Assert.True(_presenter.NextButtonEnabled);
                // An empty ConnectingError means no connection failure was recorded while polling.
                Assert.Equal(string.Empty, _presenter.ConnectingError);
                Assert.Equal(new DeviceIdentification("MX-SIM", "1.0"), device.Identification);
            }
        }

        /// <summary>
        /// The device reports 1.0, so a project version of 1.0 skips the firmware write and 2.0
        /// triggers it. The user program and the additional file are checked in both cases.
        /// </summary>
        [Theory]
        [InlineData("1.0", false)]
        [InlineData("2.0", true)]
        public async Task FirmwareIsWrittenOnlyWhenTheVersionsDiffer(string projectVersion, bool firmwareWritten)
        {
            using (var standIn = TcpDeviceFixture.Start())
            {
                _project.FirmwareVersion = projectVersion;
                // A 300-byte additional file under number 0x2000, whose saved length is checked
                // below.
                _project.AdditionalFiles.Add(new AdditionalFile(0x2000, new byte[300], "extra.bin"));
                var delay = new ShortDelay();
                var read = new ReadDeviceIdentificationService();
                var writeFile = new WriteFileByModbusService(_project);
                var writeByScp = new WriteFileByScpService(new ScpConnection(), _project);
                var byScp = new CanWriteByScpSpecification(_project);
                // The same user-program processor is used both after waiting for the device and
                // directly by the firmware processor.
                var writeUserProgram = new WriteUserProgramProcessor(writeFile, writeByScp, byScp, _presenter);
                // The chain LoadProjectPageViewModel builds.
                var processor = new CheckDeviceAfterWritingProcessor(read, delay, _masterFactory,
                    new WriteFirmwareProcessor(_project, _masterFactory, writeFile, writeByScp, _presenter, byScp,
                        new WaitForDeviceThenWriteProcessor(_masterFactory, read, delay, writeUserProgram), writeUserProgram));

                // The identification passed in matches what the fixture reports.
                await processor.Handle(new WriteProgramCommand(_connection, OnTcp(standIn), "", null,
                    new DeviceIdentification("MX-SIM", "1.0")), CancellationToken.None);

                // Maps a file number to the fixture's saved file. 0xFFF0 is 65520, the same
                // user-program file the serial test reads.
                string File(int number) => Path.Combine(standIn.Folder, number + ".bin");
                Assert.Equal(firmwareWritten, System.IO.File.Exists(File(0x90)));
                Assert.Equal(_project.UserProgram, System.IO.File.ReadAllBytes(File(0xFFF0)));
                Assert.Equal(300, System.IO.File.ReadAllBytes(File(0x2000)).Length);
                // Progress must end at 100 and also pass through values strictly between 0 and
                // 100, so more than the start and end is reported.
                Assert.Equal(100, _presenter.Progress.Last());
                Assert.True(_presenter.Progress.Where(p => p > 0 && p < 100).Any());
            }
        }
    }
}
