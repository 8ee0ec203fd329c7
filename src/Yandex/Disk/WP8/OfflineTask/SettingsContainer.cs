using System.Threading.Tasks;
using Windows.Storage;

namespace Yandex.Disk.WP8.OfflineTask
{
    /// <summary>
    /// What the app saved of the signed-in user and the offline settings, read in the background
    /// task's own process.
    /// </summary>
    internal sealed class SettingsContainer
    {
        public string Token { get; private set; }
        public bool OfflineIsEnabled { get; private set; }
        public bool OfflineAnyNetwork { get; private set; }

        /// <summary>
        /// Null when no user is signed in.
        /// </summary>
        public static Task<SettingsContainer> LoadSettingsAsync()
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            var token = values["atoken"] as string;
            if (string.IsNullOrEmpty(token))
            {
                return Task.FromResult<SettingsContainer>(null);
            }
            return Task.FromResult(new SettingsContainer
            {
                Token = token,
                OfflineIsEnabled = !values.ContainsKey("OfflineIsEnabled") || (bool)values["OfflineIsEnabled"],
                OfflineAnyNetwork = !values.ContainsKey("OfflineAnyNetwork") || (bool)values["OfflineAnyNetwork"]
            });
        }
    }
}
