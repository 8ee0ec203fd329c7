/*
 * Implements ICommand by forwarding to caller-supplied delegates, in a parameterless form and a
 * generic form that casts its parameter to T. Neither class caches enablement: CanExecute reruns
 * the predicate on each query, and listeners learn of changes only when code raises
 * CanExecuteChanged. Both classes use the same compare-and-swap loop for event subscription.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace Yandex.MVVM
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Optional; when it is null, the command always reports itself executable.
        /// </summary>
        private readonly Func<bool> _canExecute;
        private readonly Action _handler;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action handler)
        {
            _handler = handler;
        }

        public RelayCommand(Action handler, Func<bool> canExecute)
        {
            _handler = handler;
            _canExecute = canExecute;
        }

        #region ICommand members
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is enabled. Otherwise the predicate's current result
            // is returned, so a predicate that returns false disables the bound control.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object o)
        {
            // A null handler makes Execute a no-op instead of throwing.
            if(_handler != null)
                _handler();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue = _canExecuteChanged;
                // Retries until no other thread has swapped the delegate list mid-update, so
                // concurrent subscriptions are not lost.
                do
                {
                    handler = oldValue;
                    oldValue = Interlocked.CompareExchange(ref _canExecuteChanged, (EventHandler)Delegate.Combine(handler, value), handler);
                }
                while (oldValue != handler);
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
                while (oldValue != handler);
            }
        }

        /// <summary>
        /// The predicate is not observed, so owners must call this after its inputs change for
        /// bound controls to re-query CanExecute.
        /// </summary>
        public void OnCanExecuteChanged(EventArgs e)
        {
            var handler = _canExecuteChanged;

            if (handler != null)
                handler(this, e);
        }

        #endregion
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        #region ICommand members
        public bool CanExecute(object parameter)
        {
            if(_canExecute != null)
            {
                // With a predicate set, the parameter must be a T. Null or another type throws,
                // because the is-test is false for null.
                if(parameter is T)
                    return _canExecute((T) parameter);
                throw new ArgumentException("parameter is of invalid type");
            }
            // Without a predicate, every parameter, including null, counts as executable.
            return true;
        }

        public void Execute(object parameter)
        {
            // Direct cast: a parameter that is not a T throws InvalidCastException here.
            _execute((T) parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                EventHandler handler;
                EventHandler oldValue = _canExecuteChanged;
                do
                {
                    handler = oldValue;
                    oldValue = Interlocked.CompareExchange(ref _canExecuteChanged, (EventHandler)Delegate.Combine(handler, value), handler);
                }
                while (oldValue != handler);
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
                while (oldValue != handler);
            }
        }
        #endregion
    }
}
