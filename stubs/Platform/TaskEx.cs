// Stand-in for TaskEx of Microsoft.Bcl.Async (not served here): the members the code calls, forwarding to Task.
using System.Runtime.CompilerServices;

namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static YieldAwaitable Yield()
        {
            return Task.Yield();
        }

        public static Task WhenAll(params Task[] tasks)
        {
            return Task.WhenAll(tasks);
        }

        public static Task<Task> WhenAny(params Task[] tasks)
        {
            return Task.WhenAny(tasks);
        }
    }
}
