using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Сервис ожидания устройства, который ожидает перелоада устройства.
/// </summary>
public interface IWaitForDeviceService
{
    /// <summary>
    /// Дождаться устройства, дождавшись доступности.
    /// </summary>
    Task<IModbusMaster> Wait(IModbusConnection modbusConnection, Device device, CancellationToken token, int ms = 120_000);
}
