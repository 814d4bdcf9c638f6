/*
 * WaitForDeviceService awaits Delay(5_000, token) between failed device polls.
 */
namespace ReplicationUtilite.ApplicationLayer;

public interface ITaskDelayService
{
    Task Delay(int ms, CancellationToken token);
}
