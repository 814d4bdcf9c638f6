/*
 * Immutable request passed between the write processors. Connection, Device and Password must be
 * non-null. Master and DeviceIdentification are optional: some processors require one of them, so
 * a processor rebuilds the command to attach a fresh master.
 */
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public class WriteProgramCommand
{
    /// <summary>
    /// WriteUserProgramProcessor throws if this is null.
    /// </summary>
    public IModbusMaster? Master { get; private set; }
    
    public IModbusConnection Connection { get; private set; }
    
    public Device Device { get; private set; }
    
    /// <summary>
    /// An empty string passes the constructor check, and WriteFileByScpService then uses its
    /// default password.
    /// </summary>
    public string Password { get; private set; }
    
    /// <summary>
    /// WriteFirmwareProcessor requires this and compares its version string.
    /// </summary>
    public DeviceIdentification? DeviceIdentification { get; private set; }

    public WriteProgramCommand(IModbusConnection connection, Device device, string password, IModbusMaster? master = null, DeviceIdentification? deviceIdentification = null)
    {
        if (connection == null) throw new ArgumentNullException(nameof(connection));
        if (device == null) throw new ArgumentNullException(nameof(device));
        if (password == null) throw new ArgumentNullException(nameof(password));
        Master = master;
        Connection = connection;
        Device = device;
        Password = password;
        DeviceIdentification = deviceIdentification;
    }
}
