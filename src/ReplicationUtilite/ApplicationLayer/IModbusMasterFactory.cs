using Modbus.Device;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Each call opens a new connection, which the caller owns and must dispose.
/// </summary>
public interface IModbusMasterFactory
{
    /// <summary>
    /// Создает Modbus соединение с устройством по значениям из устройства. 
    /// </summary>
    /// <param name="device">Устройство, к которому производится подключение.</param>
    /// <param name="token">Токен отмены процесса.</param>
    /// <returns>Способ подключения модбас.</returns>
    Task<IModbusMaster> CreateByDevice(Device device, CancellationToken token);
}
