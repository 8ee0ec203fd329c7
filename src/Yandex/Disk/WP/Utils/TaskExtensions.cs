using System.Threading;
using System.Threading.Tasks;

namespace Yandex.Disk.WP.Utils
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The task's result, or OperationCanceledException as soon as the token is cancelled.
        /// </summary>
        public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            return task.WaitAsync(cancellationToken);
        }
    }
}
