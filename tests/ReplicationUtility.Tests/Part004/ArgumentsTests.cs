/*
 * Tests ParseCommandArgumentsService and GetAllowedConnectionTypesService. The first applies
 * command-line arguments to a Device, a SerialPort and the project's stored password; the second
 * chooses the allowed connection types from the project's containers version. A local validator
 * accepts only port names that start with COM. xUnit makes a new class instance for each test, so
 * the device, port and project start fresh every time.
 */
using System;
using System.IO.Ports;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.DomainLayer;
using Xunit;

namespace ReplicationUtility.Tests.Part004
{
    public class ArgumentsTests
    {
        /// <summary>
        /// Throws with the same resource text the service uses for bad arguments. The comparison
        /// ignores case, so com3 also passes.
        /// </summary>
        private sealed class ComPortValidator : IPortNameValidator
        {
            public void Validate(string portName)
            {
                if (!portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(FakeProject.Text("WrongCommandLineArguments"));
            }
        }

        private readonly Device _device = new Device(16);
        private readonly SerialPort _serialPort = new SerialPort();
        private readonly FakeProject _project = new FakeProject();

        /// <summary>
        /// Each call builds a new service over the shared device, port and project.
        /// </summary>
        private void Apply(params string[] arguments) =>
            new ParseCommandArgumentsService(_device, _serialPort, _project, new ComPortValidator())
                .ApplyCommandArgumentsSettings(arguments);

        [Fact]
        public void SerialArgumentsSetThePortTheAddressAndThePassword()
        {
            // The arguments show that names are matched whatever their case, with or without a
            // leading -, — or /.
            Apply("/silent", "portName=COM3", "-BAUDRATE=19200", "—parity=Even", "readTimeout=500", "writeTimeout=700",
                "address=5", "password=secret");

            Assert.Equal(ConnectionType.SerialPort, _device.ConnectionType);
            // The password is handed to the project's StorePassword and read back through
            // GetPassword.
            Assert.Equal(new object[] { "COM3", 19200, Parity.Even, 500, 700, 5, "secret" },
                new object[] { _serialPort.PortName, _serialPort.BaudRate, _serialPort.Parity, _serialPort.ReadTimeout,
                    _serialPort.WriteTimeout, _device.Address, _project.GetPassword() });
        }

        [Fact]
        public void EthernetArgumentsSetTheAddressAndPort()
        {
            Apply("/silent", "ipAddress=127.0.0.1", "ipPort=1502");

            Assert.Equal(ConnectionType.Ethernet, _device.ConnectionType);
            Assert.Equal("127.0.0.1", _device.IpAddress);
            Assert.Equal(1502, _device.IpPort);
        }

        /// <summary>
        /// Mixing serial and Ethernet arguments, an unknown or valueless name, address 0, an IP
        /// address with a port, or a non-COM port are refused as wrong arguments. Giving only
        /// /silent or only a password, with no connection, is refused as a wrong count.
        /// </summary>
        [Theory]
        [InlineData("WrongCommandLineArguments", "portName=COM3", "ipAddress=127.0.0.1")]
        [InlineData("WrongCommandLineArguments", "ipAddress=127.0.0.1", "baudRate=9600")]
        [InlineData("WrongCommandLineArguments", "address=2", "ipAddress=127.0.0.1")]
        [InlineData("WrongCommandLineArguments", "connectionType=Ethernet", "portName=COM3")]
        [InlineData("WrongCommandLineArguments", "portName=ttyS0")]
        [InlineData("WrongCommandLineArguments", "portName")]
        [InlineData("WrongCommandLineArguments", "speed=9600")]
        [InlineData("WrongCommandLineArguments", "address=0")]
        [InlineData("WrongCommandLineArguments", "ipAddress=localhost:502")]
        [InlineData("WrongCountCommandArguments", "/silent")]
        [InlineData("WrongCountCommandArguments", "password=secret")]
        public void BadOrMissingArgumentsAreRefused(string message, params string[] arguments)
        {
            var error = Assert.Throws<InvalidOperationException>(() => Apply(arguments));

            // The expected message is read from the same resources the service uses.
            Assert.Equal(FakeProject.Text(message), error.Message);
        }

        /// <summary>
        /// Version 0 allows only the serial port and version 2 allows both types, while version 3
        /// throws NotSupportedException.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { ConnectionType.SerialPort })]
        [InlineData(2, new[] { ConnectionType.SerialPort, ConnectionType.Ethernet })]
        [InlineData(3, null)]
        public void AllowedConnectionTypesFollowTheContainersVersion(int containersVersion, ConnectionType[]? expected)
        {
            _project.ContainersVersion = containersVersion;
            var service = new GetAllowedConnectionTypesService(_project);

            if (expected == null)
                Assert.Throws<NotSupportedException>(() => service.GetByContainersVersion());
            else
                Assert.Equal(expected, service.GetByContainersVersion());
        }
    }
}
