/*
 * Reads a device's name and firmware version over Modbus and packs them into a
 * DeviceIdentification. Both reads go through the caller's connection and master, one after the
 * other, with a single string converter. Nothing here catches errors, so a failed or cancelled
 * read reaches the caller. WaitForDeviceService relies on that failure to decide the device is not
 * yet reachable.
 */
using Modbus.Device;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.DataConverters;
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public class ReadDeviceIdentificationService : IReadDeviceIdentificationService
{
    /// <inheritdoc />
    public async Task<DeviceIdentification> ReadByModbus(IModbusMaster master, IModbusConnection connection,
        CancellationToken token)
    {
        // Only delegates, so the interface method and the static helper return the same task
        // result.
        return await ReadDeviceIdentificationByModbus(master, connection, token);
    }

    private static async Task<DeviceIdentification> ReadDeviceIdentificationByModbus(IModbusMaster master,
        IModbusConnection connection, CancellationToken token)
    {
        // One StringConverter instance decodes both reads. The helper receives it as a parameter
        // rather than building its own.
        var stringConverter = new StringConverter(16);

        // The name is read first and the firmware version second. If the name read throws, no
        // version read is attempted.
        var deviceName =
            await ReadDeviceParameterFromRegistry(master, connection, ProtocolConstants.DeviceNameRegistry, 16, stringConverter, token);

        var deviceFirmwareVersion =
            await ReadDeviceParameterFromRegistry(master, connection, ProtocolConstants.DeviceFirmwareVerRegistry, 16, stringConverter, token);

        // The constructor takes the name first and the version second, matching the order of the
        // reads.
        return new DeviceIdentification(deviceName, deviceFirmwareVersion);
    }

    private static async Task<string> ReadDeviceParameterFromRegistry(IModbusMaster master,
        IModbusConnection connection, ushort registry, ushort paramsLength, StringConverter stringConverter,
        CancellationToken token)
    {
        // Returns whatever the connection decodes. Errors and cancellation from ReadParameter pass
        // through unchanged.
        return await connection.ReadParameter<string>(master, registry, paramsLength, stringConverter, token);
    }
}
