/*
 * Declares writing a user program or firmware over SCP, where the device is reached by a host
 * address string rather than a Modbus connection.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public interface IWriteFileByScpService
{
    Task WriteUserProgram(string password, string hostAddress,
        IMainPresenter mainPresenter, CancellationToken token);

    Task WriteFirmware(string password, string hostAddress, 
        IMainPresenter mainPresenter, CancellationToken token);
}
