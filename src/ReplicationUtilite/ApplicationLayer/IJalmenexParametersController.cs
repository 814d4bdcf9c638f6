/*
 * Reads or writes one JalmenexParameter through a transmitter. Both calls are asynchronous and
 * cancellable.
 */
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer;

public interface IJalmenexParametersController
{
    Task ReadParameter(JalmenexParameter parameter, ITransmitter transmitter, CancellationToken token);

    Task WriteParameter(JalmenexParameter parameter, ITransmitter transmitter, CancellationToken token);
}
