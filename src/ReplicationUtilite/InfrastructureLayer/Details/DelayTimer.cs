using System.Threading;
using System.Threading.Tasks;
using ReplicationUtilite.ApplicationLayer;

namespace ReplicationUtilite.InfrastructureLayer.Details
{
    public sealed class DelayTimer : IDelayTimer
    {
        /// <summary>
        /// Completes after delay milliseconds, or turns cancelled when the token fires.
        /// </summary>
        public Task Delay(int delay, CancellationToken token)
        {
            return TaskScheduler.Default.Delay(delay, token);
        }
    }
}
