/*
 * Brings a device's firmware up to the version shipped in the resources, then writes the user
 * program. The command must carry the DeviceIdentification read earlier. When its version string
 * differs from the repository's, the firmware goes over SCP or Modbus, depending on the
 * specification applied to the device. After a 5 s pause, the command goes to the wait processor
 * while the device reboots. In every case a new Modbus master is then created and passed, in a
 * rebuilt command, to the user-program processor.
 */
using ReplicationUtilite.DomainLayer;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Обработчик, осуществляющий запись ПО прибора и ожидание перезагрузки устрства.
/// </summary>
public sealed class WriteFirmwareProcessor : IWriteProgramCommandProcessor
{
    private readonly IResourcesRepository _resourcesRepo;
    private readonly IModbusMasterFactory _masterFactory;
    private readonly IWriteFileByModbusService _writeFileByModbusService;
    private readonly IWriteFileByScpService _writeFileByScpService;
    private readonly ISpecification<Device> _canWriteByScpSpecification;
    private readonly IMainPresenter _mainPresenter;
    private readonly IWriteProgramCommandProcessor _writeUserProgramProcessor;
    private readonly IWriteProgramCommandProcessor _waitForDeviceProcessor;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="resourcesRepo">Репозиторий ресурсов приложения.</param>
    /// <param name="masterFactory">Фабрика создания видов соединения с Modbus устройтсвами.</param>
    /// <param name="writeFileByModbusService">Сервис записи файлов по Modbus.</param>
    /// <param name="writeFileByScpService">Записи файлов по SCP.</param>
    /// <param name="mainPresenter">Презентер представления.</param>
    /// <param name="canWriteByScpSpecification">Спецификация, определяющая, должна ли запись ПО осуществляться по SCP.</param>
    /// <param name="waitForDeviceProcessor">Процесс ожидания перезагрузки устройства.</param>
    /// <param name="writeUserProgramProcessor">Обработчик записи пользовательской программы.</param>
    /// <exception cref="ArgumentNullException">Выбрасывает исключение в случае переданного объекта null.</exception>
    public WriteFirmwareProcessor(IResourcesRepository resourcesRepo,
        IModbusMasterFactory masterFactory,
        IWriteFileByModbusService writeFileByModbusService,
        IWriteFileByScpService writeFileByScpService,
        IMainPresenter mainPresenter,
        ISpecification<Device> canWriteByScpSpecification, IWriteProgramCommandProcessor waitForDeviceProcessor,
        IWriteProgramCommandProcessor writeUserProgramProcessor)
    {
        if (resourcesRepo == null) throw new ArgumentNullException(nameof(resourcesRepo));
        if (masterFactory == null) throw new ArgumentNullException(nameof(masterFactory));
        if (writeFileByModbusService == null) throw new ArgumentNullException(nameof(writeFileByModbusService));
        if (writeFileByScpService == null) throw new ArgumentNullException(nameof(writeFileByScpService));
        if (mainPresenter == null) throw new ArgumentNullException(nameof(mainPresenter));
        if (canWriteByScpSpecification is null) throw new ArgumentNullException(nameof(canWriteByScpSpecification));
        if (waitForDeviceProcessor is null) throw new ArgumentNullException(nameof(waitForDeviceProcessor));
        if (writeUserProgramProcessor == null) throw new ArgumentNullException(nameof(writeUserProgramProcessor));
        _resourcesRepo = resourcesRepo;
        _masterFactory = masterFactory;
        _writeFileByModbusService = writeFileByModbusService;
        _writeFileByScpService = writeFileByScpService;
        _mainPresenter = mainPresenter;
        _canWriteByScpSpecification = canWriteByScpSpecification;
        _waitForDeviceProcessor = waitForDeviceProcessor;
        _writeUserProgramProcessor = writeUserProgramProcessor;
    }

    /// <inheritdoc />
    public async Task Handle(WriteProgramCommand command, CancellationToken token)
    {
        // DeviceIdentification is optional on WriteProgramCommand but required here, because the
        // firmware decision depends on it.
        if (command.DeviceIdentification == null) throw new ArgumentNullException("command.DeviceIdentification");
        var versionFromRepository = new Version(_resourcesRepo.GetFirmwareVersion());
        // System.Version throws if either string is not in the form
        // major.minor[.build[.revision]]. Equality compares every component, so "1.2" and "1.2.0"
        // count as different, and the firmware is rewritten.
        var versionFromDevice = new Version(command.DeviceIdentification.VerValue.ToString());
        if (!versionFromDevice.Equals(versionFromRepository))
        {
            // The same specification object decides both the firmware path here and, when the
            // user-program processor is of that type, its path as well.
            if (_canWriteByScpSpecification.IsSatisfied(command.Device))
            {
                // The SCP upload finishes by sending its own reboot command file.
                await _writeFileByScpService.WriteFirmware(command.Password, command.Device.IpAddress, _mainPresenter,
                    token);
            }
            else
            {
                // This master lives only until the end of the else block. It cannot be reused
                // after the reboot.
                using var master = await _masterFactory.CreateByDevice(command.Device, token);
                await _writeFileByModbusService.WriteFirmware(master, command.Connection, command.Password,
                    _mainPresenter, token);
            }

            // The pause gives the device time to go down before the wait processor starts checking
            // for it.
            await TaskScheduler.Default.Delay(5_000, token);
            // Receives the original command unchanged, including its Master and
            // DeviceIdentification.
            await _waitForDeviceProcessor.Handle(command, token);
        }

        // Created after any firmware write and wait, so it targets the device in its current
        // state. It is disposed when Handle returns, after the user program is written.
        using var masterAfterWaiting = await _masterFactory.CreateByDevice(command.Device, token);
        await _writeUserProgramProcessor.Handle(new WriteProgramCommand(
            command.Connection,
            command.Device,
            command.Password,
            masterAfterWaiting), token);
    }
}
