/*
 * Asynchronous wait of the given delay, cancellable through the token.
 */
namespace ReplicationUtilite.ApplicationLayer;

public interface IDelayTimer
{
    Task Delay(int delay, CancellationToken token);
}
