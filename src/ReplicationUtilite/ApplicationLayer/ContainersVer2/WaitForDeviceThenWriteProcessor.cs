/*
 * Decorates another write processor. It first waits for the device to come back, through the base
 * class's WaitForDevice and the injected master factory. It then hands the inner processor a copy
 * of the command that carries the fresh Modbus master. The master is disposed as soon as the inner
 * write finishes, and a 5 s pause follows before Handle returns.
 */
namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Ожидает перезагрузки прибора и записывает на него ПО.
/// </summary>
public sealed class WaitForDeviceThenWriteProcessor : BaseDeviceWaitingProcessor, IWriteProgramCommandProcessor
{
    private readonly IModbusMasterFactory _masterFactory;

    private readonly IWriteProgramCommandProcessor _writeUserProgramProcessor;
    public WaitForDeviceThenWriteProcessor(IModbusMasterFactory masterFactory,
        IReadDeviceIdentificationService readDeviceIdentification,
        ITaskDelayService taskDelayService,
        IWriteProgramCommandProcessor writeUserProgramProcessor) : base(readDeviceIdentification, taskDelayService)
    {
        if (writeUserProgramProcessor == null) throw new ArgumentNullException(nameof(writeUserProgramProcessor));
        _masterFactory = masterFactory;
        _writeUserProgramProcessor = writeUserProgramProcessor;
    }

    /// <inheritdoc />
    public async Task Handle(WriteProgramCommand command, CancellationToken token)
    {
        // The using block limits the master's lifetime to the inner write. Any earlier Master or
        // DeviceIdentification on the incoming command is not carried over.
        using (var modbusMaster = await WaitForDevice(command.Connection, command.Device, _masterFactory, token))
        {
            await _writeUserProgramProcessor.Handle(new WriteProgramCommand(
                command.Connection,
                command.Device,
                command.Password,
                modbusMaster), token);
        }

        // This pause runs after the master has already been disposed.
        await TaskScheduler.Default.Delay(5_000, token);
    }
}
