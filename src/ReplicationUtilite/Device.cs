using ReplicationUtilite.DomainLayer;
using TransportLevel;

namespace ReplicationUtilite;

/// <summary>
/// The device the project is written to: how it is reached and what it said it is.
/// </summary>
public sealed class Device
{
    /// <param name="addressBits">Address width of the parameter protocol, in bits.</param>
    public Device(int addressBits)
    {
        Protocol = new JalmenexProtocol(addressBits);
    }

    /// <summary>
    /// Network address of the device; 1 until a serial setting changes it.
    /// </summary>
    public int Address { get; set; } = 1;

    public ConnectionType ConnectionType { get; set; } = ConnectionType.SerialPort;

    public string IpAddress { get; set; }

    public int IpPort { get; set; } = 502;

    /// <summary>
    /// Set once the device has been verified.
    /// </summary>
    public DeviceIdentification Identification { get; set; }

    /// <summary>
    /// Protocol of the parameter commands.
    /// </summary>
    public JalmenexProtocol Protocol { get; }
}
