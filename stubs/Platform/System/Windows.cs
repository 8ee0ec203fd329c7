// Stand-in for the non-visual Silverlight pieces of System.Windows: the application (Current, and its
// UnhandledException for what fails on the UI thread), its dispatcher (one UI thread that runs posted
// work in order) and Size.
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace System.Windows
{
    public class Deployment
    {
        static readonly Deployment _current = new Deployment();

        public static Deployment Current { get { return _current; } }

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal static void Report(Exception e)
        {
            var app = Current;
            var handler = app == null ? null : app.UnhandledException;
            if (handler != null) handler(app, new ApplicationUnhandledExceptionEventArgs(e));
            else Console.Error.WriteLine(e);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex)
        {
            ExceptionObject = ex;
        }

        public Exception ExceptionObject { get; private set; }
    }

    /// <summary>
    /// The app's XAML resources. Their files are not in the repository and there is no renderer: a
    /// resource is known by its key.
    /// </summary>
    public class ResourceDictionary
    {
        public Uri Source { get; set; }

        public object this[object key]
        {
            get { return key; }
        }
    }

    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        internal Dispatcher()
        {
            _thread = new Thread(() =>
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Application.Report(e); }
                }
            }) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        public Task InvokeAsync(Action a)
        {
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Add(() =>
            {
                try { a(); done.SetResult(null); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
