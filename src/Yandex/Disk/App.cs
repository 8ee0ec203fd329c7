using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk
{
    /// <summary>
    /// The statics of the app that its logic reads; the rest of App is in App.xaml.cs.
    /// </summary>
    public partial class App
    {
        static string _ver;
        /// <summary>
        /// The version is read from SysHelpers once and cached for later calls.
        /// </summary>
        internal static string ver { get {
            if (_ver == null) {
                _ver = SysHelpers.Version;
            }
            return _ver;
        } }
        public static PushService Push;
    }
}
