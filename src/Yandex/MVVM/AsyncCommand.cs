/*
 * Wraps task-returning delegates as ICommand objects whose enablement is a flag set from code.
 * Both constructors store a single Func<object, Task>, so Execute always passes its parameter
 * through, and the parameterless form ignores it. SetCanExecute changes the flag and raises
 * CanExecuteChanged. AsyncActionCommand adapts a synchronous Action<object> to the same shape.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;

namespace Yandex.MVVM
{
    public class AsyncCommand : ICommand
    {
        private readonly Func<object, Task> _action;
        private bool _canExecute;
        private EventHandler _canExecuteChanged;

        public AsyncCommand([NotNull] Func<Task> action)
        {
            if(action == null) throw new ArgumentNullException("action");

            // The parameter is discarded so that Execute can call every stored delegate the same
            // way.
            _action = param => action();
            _canExecute = true;
        }

        public AsyncCommand([NotNull] Func<object, Task> action)
        {
            if(action == null) throw new ArgumentNullException("action");

            _action = action;
            _canExecute = true;
        }

        #region Implementation of ICommand

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        /// <summary>
        /// Awaits the delegate inside an async void method, so ICommand callers get no task to
        /// observe, and the method returns to them at the first incomplete await.
        /// </summary>
        public async void Execute(object parameter)
        {
            await _action(parameter);
        }

        public void SetCanExecute(bool canExecute)
        {
            // An unchanged value returns early, so subscribers are notified only on an actual
            // transition.
            if(_canExecute == canExecute) return;

            _canExecute = canExecute;
            OnCanExecuteChanged();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue = _canExecuteChanged;
                // Lock-free subscribe: if another thread replaced the field between the read and
                // the exchange, CompareExchange returns that newer value and the loop retries with
                // it.
                do
                {
                    handler = oldValue;
                    oldValue = Interlocked.CompareExchange(ref _canExecuteChanged, (EventHandler)Delegate.Combine(handler, value), handler);
                }
                while(oldValue != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler oldValue = _canExecuteChanged;
                do
                {
                    handler = oldValue;
                    oldValue = Interlocked.CompareExchange(ref _canExecuteChanged, (EventHandler)Delegate.Remove(handler, value), handler);
                }
                while(oldValue != handler);
            }
        }
        #endregion

        protected virtual void OnCanExecuteChanged()
        {
            // The local copy stops a concurrent unsubscribe from nulling the field between the
            // check and the call.
            EventHandler handler = _canExecuteChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class AsyncActionCommand : AsyncCommand
    {
        public AsyncActionCommand([NotNull] Action<object> action)
            : base(GetFunction(action))
        {
        }

        private static Func<object, Task> GetFunction(Action<object> action)
        {
            if(action == null)
                throw new ArgumentNullException("action");
            return async param =>
                             {
                                 // Yielding first makes the action run in a continuation after
                                 // Execute has already returned to its caller.
                                 await TaskEx.Yield();
                                 action(param);
                             };
        }
    }
}
