using System;
using System.Windows;
using Yandex.Threading.Interfaces;

namespace Yandex.Threading
{
    /// <summary>
    /// Posts delegates to the application's dispatcher.
    /// </summary>
    public class UiDispatcher : IUiDispatcher
    {
        public void BeginInvoke(Delegate d, params object[] args)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => d.DynamicInvoke(args));
        }
    }
}
