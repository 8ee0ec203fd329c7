/*
 * Base for view models that routes PropertyChanged notifications through an injected UI dispatcher
 * instead of raising them on the calling thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Yandex.Threading.Interfaces;

namespace Yandex.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected readonly IUiDispatcher _uiDispatcher;

        protected ViewModelBase([NotNull] IUiDispatcher uiDispatcher)
        {
            if(uiDispatcher == null)
                throw new System.ArgumentNullException("uiDispatcher");
            _uiDispatcher = uiDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
            {
                // The handler snapshot and the name are captured now, but the call is handed to
                // the dispatcher's BeginInvoke. propertyName defaults to the calling member's
                // name.
                _uiDispatcher.BeginInvoke(new System.Action(() =>
                                          handler(this, new PropertyChangedEventArgs(propertyName))), new object[0]);
            }
        }
    }
}
