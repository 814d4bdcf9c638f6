using System.Threading;
using System.Threading.Tasks;
using ReplicationUtilite.ApplicationLayer;

namespace ReplicationUtilite.InfrastructureLayer.Details
{
    public class TaskDelayService : ITaskDelayService
    {
        /// <summary>
        /// Completes after ms milliseconds; cancelling the token cancels the task.
        /// </summary>
        public Task Delay(int ms, CancellationToken token)
        {
            return TaskScheduler.Default.Delay(ms, token);
        }
    }
}
