using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.DomainLayer;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Runs the Modbus identification read with the shared serial port opened through the transmitter,
/// so the read takes its turn with the other users of the port.
/// </summary>
public sealed class ReadDeviceIdentificationBySerialPortService : IReadDeviceIdentificationService
{
    private readonly IReadDeviceIdentificationService _readDeviceIdentification;
    private readonly ITransmitter _transmitter;

    public ReadDeviceIdentificationBySerialPortService(IReadDeviceIdentificationService readDeviceIdentification,
        ITransmitter transmitter)
    {
        _readDeviceIdentification = readDeviceIdentification ?? throw new ArgumentNullException(nameof(readDeviceIdentification));
        _transmitter = transmitter ?? throw new ArgumentNullException(nameof(transmitter));
    }

    public async Task<DeviceIdentification> ReadByModbus(IModbusMaster master, IModbusConnection connection,
        CancellationToken token)
    {
        try
        {
            _transmitter.OpenPort();
            return await _readDeviceIdentification.ReadByModbus(master, connection, token);
        }
        finally
        {
            _transmitter.ClosePort();
        }
    }
}
