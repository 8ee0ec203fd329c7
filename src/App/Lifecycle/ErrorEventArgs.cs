/*
 * Event data that carries a single exception, and the constructor rejects null, so a newly built
 * instance always holds an error.
 */
using System;
using Strings;
using JetBrains.Annotations;

namespace App.Lifecycle
{
    internal class ErrorEventArgs : EventArgs
    {
        private Exception error;
        public ErrorEventArgs([NotNull] Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(ErrorMessages.StringAt56());
            }
            Error = exception;
        }
        public Exception Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
            }
        }
    }
}
