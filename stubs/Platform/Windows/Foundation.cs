// Stand-in for WinRT Windows.Foundation: asynchronous operations (awaitable, cancellable, with progress,
// turned into tasks by AsTask) over .NET tasks, and the typed event handler.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public delegate void AsyncOperationProgressHandler<TResult, TProgress>(IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, TProgress progressInfo);

    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
        Task AsTask();
        void Cancel();
    }

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
        TResult GetResults();
        Task<TResult> AsTask();
        Task<TResult> AsTask(CancellationToken cancellationToken);
        void Cancel();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress> : IAsyncOperation<TResult>
    {
        AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }
        Task<TResult> AsTask(IProgress<TProgress> progress);
        Task<TResult> AsTask(CancellationToken cancellationToken, IProgress<TProgress> progress);
    }

    /// <summary>
    /// The work starts at once, as a WinRT operation does; Cancel or a token given to AsTask cancels it.
    /// </summary>
    public class AsyncOperation<TResult, TProgress> : IAsyncOperationWithProgress<TResult, TProgress>, IAsyncAction
    {
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly Task<TResult> _task;
        IProgress<TProgress> _progress;

        public AsyncOperation(Func<CancellationToken, Action<TProgress>, Task<TResult>> start)
        {
            _task = start(_cts.Token, Report);
        }

        public static AsyncOperation<TResult, TProgress> FromResult(TResult result)
        {
            return new AsyncOperation<TResult, TProgress>((ct, report) => Task.FromResult(result));
        }

        void Report(TProgress value)
        {
            var handler = Progress;
            if (handler != null) handler(this, value);
            var progress = _progress;
            if (progress != null) progress.Report(value);
        }

        public AsyncOperationProgressHandler<TResult, TProgress> Progress { get; set; }

        public TaskAwaiter<TResult> GetAwaiter() { return _task.GetAwaiter(); }
        TaskAwaiter IAsyncAction.GetAwaiter() { return ((Task)_task).GetAwaiter(); }
        Task IAsyncAction.AsTask() { return _task; }
        /// <summary>
        /// GetResults blocks until the task ends and throws an AggregateException if the work
        /// failed. WinRT's GetResults instead fails when the operation has not completed yet.
        /// </summary>
        public TResult GetResults() { return _task.Result; }
        public Task<TResult> AsTask() { return _task; }
        public void Cancel() { _cts.Cancel(); }

        public Task<TResult> AsTask(CancellationToken cancellationToken)
        {
            cancellationToken.Register(_cts.Cancel);
            return _task;
        }

        public Task<TResult> AsTask(IProgress<TProgress> progress)
        {
            _progress = progress;
            return _task;
        }

        public Task<TResult> AsTask(CancellationToken cancellationToken, IProgress<TProgress> progress)
        {
            _progress = progress;
            return AsTask(cancellationToken);
        }
    }
}

namespace Windows.Foundation
{
    /// <summary>Operations that run on this machine at once, their result or exception given at await.</summary>
    internal static class Op
    {
        public static AsyncOperation<T, object> Run<T>(Func<T> work)
        {
            // The work runs on the calling thread before the operation is returned, so every
            // operation built on Op is already finished when it is awaited. A WinRT operation
            // usually completes later, on another thread.
            return new AsyncOperation<T, object>((ct, report) =>
            {
                try { return Task.FromResult(work()); }
                catch (Exception e) { return Task.FromException<T>(e); }
            });
        }

        public static IAsyncAction Do(Action work)
        {
            return Run<object>(() => { work(); return null; });
        }
    }
}
