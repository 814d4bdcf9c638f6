/*
 * Polls a device until it answers again, for example after it reboots. Each round builds a fresh
 * Modbus master from the device settings and proves the link by reading its identification. A
 * round in which either step throws counts as a failure. After each failure it waits 5 s through
 * ITaskDelayService and tries again, until the time budget is spent.
 */
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public class WaitForDeviceService : IWaitForDeviceService
{
    private readonly IReadDeviceIdentificationService _readDeviceIdentification;
    private readonly IModbusMasterFactory _modbusMasterFactory;
    private readonly ITaskDelayService _taskDelayService;

    public WaitForDeviceService(IReadDeviceIdentificationService readDeviceIdentification,
        IModbusMasterFactory modbusMasterFactory, ITaskDelayService taskDelayService)
    {
        _readDeviceIdentification = readDeviceIdentification;
        _modbusMasterFactory = modbusMasterFactory;
        _taskDelayService = taskDelayService;
    }

    public async Task<Modbus.Device.IModbusMaster> Wait(IModbusConnection modbusConnection, Device device,
        CancellationToken token, int ms = 120_000)
    {
        // Number of retries allowed after the first try. With the default 120_000 this is 24,
        // giving 25 tries and 24 pauses of 5 s. Any ms below 5_000 gives 0, so only one try is
        // made.
        var attempt = ms / 5_000;

        Modbus.Device.IModbusMaster? modbusMaster;

        while (true)
        {
            try
            {
                modbusMaster = await _modbusMasterFactory.CreateByDevice(device, token);
            }
            catch (Exception)
            {
                // A factory failure is treated like an unreachable device, so the loop retries
                // instead of failing.
                modbusMaster = null;
            }

            if (modbusMaster is not null)
            {
                try
                {
                    // The identification result is thrown away. Only the fact that the read
                    // succeeded matters.
                    _ = await _readDeviceIdentification.ReadByModbus(modbusMaster, modbusConnection, token);
                    break;
                }
                catch (Exception)
                {
                }
            }

            // The test is made before the decrement. With attempt 24, the 25th failure sees 0 and
            // throws.
            if (attempt-- <= 0)
            {
                // The message reports the budget in whole seconds, for example 120 for the default
                // ms.
                throw new CommunicationWithDeviceWasLostException(string.Format(Resources.DeviceWasLost, ms / 1000));
            }

            await _taskDelayService.Delay(5_000, token);
        }

        // This point is reached only through the break, so the master is the one that just
        // answered.
        return modbusMaster;
    }
}
