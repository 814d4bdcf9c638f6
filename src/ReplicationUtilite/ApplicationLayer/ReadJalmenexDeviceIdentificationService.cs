/*
 * Sends two text parameter reads, one after the other, over the given transmitter, then builds the
 * identification from the values they filled in.
 */
using ReplicationUtilite.DomainLayer;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Reads the device name (parameter dev) and firmware version (parameter ver) over the parameter protocol.
/// </summary>
public sealed class ReadJalmenexDeviceIdentificationService : IReadJalmenexDeviceIdentificationService
{
    public async Task<DeviceIdentification> Read(JalmenexProtocol jalmenexProtocol, ITransmitter transmitter,
        IJalmenexParametersController parametersController, CancellationToken token)
    {
        var dev = new JalmenexParameter("dev", new TextConverter());
        var ver = new JalmenexParameter("ver", new TextConverter());
        // The reads are awaited in turn, so a failing dev read stops before ver is asked.
        await parametersController.ReadParameter(dev, transmitter, token);
        await parametersController.ReadParameter(ver, transmitter, token);
        // Convert.ToString turns a null Value into an empty string.
        return new DeviceIdentification(Convert.ToString(dev.Value), Convert.ToString(ver.Value));
    }
}
