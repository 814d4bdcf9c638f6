/*
 * Declares the handler that carries out a WriteProgramCommand asynchronously and accepts a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public interface IWriteProgramCommandProcessor
{
    Task Handle(WriteProgramCommand command, CancellationToken token);
}
