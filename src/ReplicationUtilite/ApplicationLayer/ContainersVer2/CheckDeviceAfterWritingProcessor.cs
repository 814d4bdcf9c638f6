/*
 * Wraps another write processor. The inner chain runs first, then the device is awaited after its
 * restart, identified again over Modbus and compared with the identification carried in the
 * command. A different model ends the command with DeviceNotDiscoveredException, and an exception
 * from the inner chain stops the command before any waiting.
 */
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Runs the writing chain, then waits for the device and checks it is still the same model.
/// </summary>
public sealed class CheckDeviceAfterWritingProcessor : BaseDeviceWaitingProcessor, IWriteProgramCommandProcessor
{
    private readonly IModbusMasterFactory _masterFactory;
    private readonly IWriteProgramCommandProcessor _processor;

    public CheckDeviceAfterWritingProcessor(IReadDeviceIdentificationService readDeviceIdentification,
        ITaskDelayService taskDelayService, IModbusMasterFactory masterFactory, IWriteProgramCommandProcessor processor)
        : base(readDeviceIdentification, taskDelayService)
    {
        _masterFactory = masterFactory ?? throw new ArgumentNullException(nameof(masterFactory));
        _processor = processor ?? throw new ArgumentNullException(nameof(processor));
    }

    public async Task Handle(WriteProgramCommand command, CancellationToken token)
    {
        await _processor.Handle(command, token);
        // The master from WaitForDevice is disposed when the method ends, since disposing it is
        // left to the caller.
        using var master = await WaitForDevice(command.Connection, command.Device, _masterFactory, token);
        var identification = await _readDeviceIdentification.ReadByModbus(master, command.Connection, token);
        // The comparison is ordinal and uses DevValue only. A command without an identification
        // skips the check, so any device that answers passes.
        if (command.DeviceIdentification != null &&
            !string.Equals(identification.DevValue, command.DeviceIdentification.DevValue, StringComparison.Ordinal))
            throw new DeviceNotDiscoveredException(Resources.DeviceWasNotDefined);
    }
}
