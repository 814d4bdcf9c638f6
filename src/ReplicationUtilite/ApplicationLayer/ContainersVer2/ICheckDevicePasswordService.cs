using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Сервис получения пароля устройства.
/// </summary>
public interface ICheckDevicePasswordService
{
    /// <summary>
    /// Проверка на наличие пароля чтения/записи на устройстве.
    /// </summary>
    /// <param name="connection">Драйвер соединения с устройством.</param>
    /// <param name="master">Интерфейс мастера Modbus протокола.</param>
    /// <param name="token">Токен отмены.</param>
    Task<bool> IsPasswordAccess(IModbusConnection connection,
        IModbusMaster master, CancellationToken token);

    /// <summary>
    /// Проверка на соответствие введенного пароля устройства.
    /// </summary>
    /// <param name="password">Пароль для чтения параметров.</param>
    /// <param name="connection">Драйвер соединения с устройством.</param>
    /// <param name="master">Интерфейс мастера Modbus протокола.</param>
    /// <param name="token">Токен отмены.</param>
    Task<bool> CheckPassword(string? password, IModbusConnection connection, IModbusMaster master, CancellationToken token);
}
