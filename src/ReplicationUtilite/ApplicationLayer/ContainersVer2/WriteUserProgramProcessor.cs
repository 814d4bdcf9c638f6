using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Обработчик, записывающий пользовательскую программу и ассеты в контроллер.
/// </summary>
public sealed class WriteUserProgramProcessor : IWriteProgramCommandProcessor
{
    private readonly IWriteFileByModbusService _writeFileByModbusService;
    private readonly IWriteFileByScpService _writeFileByScpService;
    private readonly ISpecification<Device> _canWriteByScpSpecification;
    private readonly IMainPresenter _mainPresenter;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="writeFileByModbusService">Сервис записи файлов по Modbus.</param>
    /// <param name="writeFileByScpService">Сервис записи файлов по SCP.</param>
    /// <param name="canWriteByScpSpecification">Спецификация, определяющая, должна ли запись ПО осуществляться по SCP.</param>
    /// <param name="mainPresenter">Презентер представления.</param>
    /// <exception cref="ArgumentNullException">Выбрасывает исключение в случае переданного объекта null.</exception>
    public WriteUserProgramProcessor(IWriteFileByModbusService writeFileByModbusService,
        IWriteFileByScpService writeFileByScpService,
        ISpecification<Device> canWriteByScpSpecification,
        IMainPresenter mainPresenter)
    {
        if (writeFileByModbusService == null)
            throw new ArgumentNullException(nameof(writeFileByModbusService));
        if (writeFileByScpService is null) throw new ArgumentNullException(nameof(writeFileByScpService));
        if (canWriteByScpSpecification is null) throw new ArgumentNullException(nameof(canWriteByScpSpecification));
        if (mainPresenter == null) throw new ArgumentNullException(nameof(mainPresenter));
        _writeFileByModbusService = writeFileByModbusService;
        _mainPresenter = mainPresenter;
        _writeFileByScpService = writeFileByScpService;
        _canWriteByScpSpecification = canWriteByScpSpecification;
    }

    /// <inheritdoc />
    public Task Handle(WriteProgramCommand command, CancellationToken token)
    {
        // The check runs even on the SCP path, where the master is never used.
        if (command.Master == null) throw new ArgumentNullException("command.Master");
        // Device.IpAddress is used only for SCP; Modbus goes through the master and the
        // connection.
        return _canWriteByScpSpecification.IsSatisfied(command.Device)
            ? _writeFileByScpService.WriteUserProgram(command.Password, command.Device.IpAddress, _mainPresenter, token)
            : _writeFileByModbusService.WriteUserProgram(command.Master, command.Connection, command.Password,
                _mainPresenter, token);
    }
}
