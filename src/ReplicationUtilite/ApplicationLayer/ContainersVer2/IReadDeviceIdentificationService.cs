using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Сервис, обеспечивающий чтение идентификации прибора.
/// </summary>
public interface IReadDeviceIdentificationService
{
    /// <summary>
    /// Прочитать идентификацию через Modbus. 
    /// </summary>
    Task<DeviceIdentification> ReadByModbus(IModbusMaster master, IModbusConnection connection, CancellationToken token);
}
