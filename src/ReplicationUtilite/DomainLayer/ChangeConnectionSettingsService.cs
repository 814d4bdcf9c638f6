/*
 * Switches a device between serial and Ethernet connection settings, refusing to mix the two. Each
 * serial setter (port name, address, baud rate) throws InvalidOperationException if the device is
 * already Ethernet or has a non-blank IP address, and otherwise marks it SerialPort.
 * ChangeIpAddress throws if the device is SerialPort or its address is not 1, and otherwise marks
 * it Ethernet. So the first setting applied fixes the mode: ChangeAddress(1) followed by
 * ChangeIpAddress fails, and so does ChangeIpAddress followed by ChangeBaudRate.
 */
using System;
using System.IO.Ports;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.DomainLayer
{
    internal class ChangeConnectionSettingsService
    {
        internal void ChangePortName(string portName, SerialPort serialPort, Device device)
        {
            if (device.ConnectionType == ConnectionType.Ethernet || !string.IsNullOrWhiteSpace(device.IpAddress))
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
            device.ConnectionType = ConnectionType.SerialPort;
            serialPort.PortName = portName;
        }

        internal void ChangeAddress(int address, Device device)
        {
            if (device.ConnectionType == ConnectionType.Ethernet || !string.IsNullOrWhiteSpace(device.IpAddress))
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
            device.ConnectionType = ConnectionType.SerialPort;
            device.Address = address;
        }

        internal void ChangeBaudRate(int baudRate, SerialPort serialPort, Device device)
        {
            if (device.ConnectionType == ConnectionType.Ethernet || !string.IsNullOrWhiteSpace(device.IpAddress))
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
            device.ConnectionType = ConnectionType.SerialPort;
            serialPort.BaudRate = baudRate;
        }

        internal void ChangeIpAddress(string ipAddress, Device device)
        {
            // Address 1 is the only address an Ethernet device may keep, so any earlier serial
            // address change blocks this call.
            if ((device.ConnectionType == ConnectionType.SerialPort) || (device.Address != 1))
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
            device.ConnectionType = ConnectionType.Ethernet;
            device.IpAddress = ipAddress;
        }
    }
}
