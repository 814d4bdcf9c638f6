using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Обработчик соединения с устройствами.
/// </summary>
public interface IVerifyDeviceService
{
    /// <summary>
    /// Открывает соединение с устройством с возможностью отмены через токен CancellationToken.None.
    /// </summary>
    /// <param name="device">Устройство, к которому выполняется подключение.</param>
    /// <param name="jalmenexProtocol">Тип сетевого общения JalmenexProtocol.</param>
    /// <param name="transmitter">Инструмент снятия/установки блокировки порта.</param>
    /// <param name="parametersController">Контроллер параметров.</param>
    /// <param name="token">Токен отмены.</param>
    /// <returns>Таск для ожидания окончания выполнения.</returns>
    Task VerifyByJalmenex(Device device, JalmenexProtocol jalmenexProtocol, ITransmitter transmitter,
        IJalmenexParametersController parametersController, CancellationToken token);
    
    /// <summary>
    /// Проверка соединения с устройством через Modbus.
    /// </summary>
    /// <param name="device">Устройство, к которому выполняется подключение.</param>
    /// <param name="master">Интерфейс мастера Modbus протокола.</param>
    /// <param name="connection">Класс, реализующий интерфейс IModbusConnection.</param>
    /// <param name="checkDevicePasswordService">Сервис проверки пароля устройства.</param>
    /// <param name="portSettingsPresenter">Презентер представления.</param>
    /// <param name="token">Токен отмены.</param>
    /// <returns>Task.</returns>
    Task VerifyByModbus(Device device, IModbusMaster master, IModbusConnection connection,
        ICheckDevicePasswordService checkDevicePasswordService, IPortSettingsPresenter portSettingsPresenter, CancellationToken token);
}
