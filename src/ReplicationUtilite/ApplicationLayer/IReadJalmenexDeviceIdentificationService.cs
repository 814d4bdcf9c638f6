using ReplicationUtilite.DomainLayer;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer;

public interface IReadJalmenexDeviceIdentificationService
{
    /// <summary>
    /// Identification over the JALMENEX protocol, the counterpart to the Modbus read.
    /// </summary>
    Task<DeviceIdentification> Read(JalmenexProtocol jalmenexProtocol, ITransmitter transmitter,
        IJalmenexParametersController parametersController, CancellationToken token);
}
