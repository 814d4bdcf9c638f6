using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Base of the processors that wait for the device to come back after a restart.
/// </summary>
public abstract class BaseDeviceWaitingProcessor
{
    protected readonly IReadDeviceIdentificationService _readDeviceIdentification;
    private readonly ITaskDelayService _taskDelayService;

    protected BaseDeviceWaitingProcessor(IReadDeviceIdentificationService readDeviceIdentification,
        ITaskDelayService taskDelayService)
    {
        _readDeviceIdentification = readDeviceIdentification ?? throw new ArgumentNullException(nameof(readDeviceIdentification));
        _taskDelayService = taskDelayService ?? throw new ArgumentNullException(nameof(taskDelayService));
    }

    /// <summary>
    /// Returns a master to the device once it answers; the caller disposes it.
    /// </summary>
    protected Task<IModbusMaster> WaitForDevice(IModbusConnection connection, Device device,
        IModbusMasterFactory masterFactory, CancellationToken token)
    {
        return new WaitForDeviceService(_readDeviceIdentification, masterFactory, _taskDelayService)
            .Wait(connection, device, token);
    }
}
