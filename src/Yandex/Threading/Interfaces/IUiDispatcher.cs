using System;

namespace Yandex.Threading.Interfaces
{
    /// <summary>
    /// Runs a delegate on the UI thread.
    /// </summary>
    public interface IUiDispatcher
    {
        void BeginInvoke(Delegate d, params object[] args);
    }
}
