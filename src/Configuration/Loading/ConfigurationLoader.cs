/*
 * Keeps the application configuration in memory, reading it from storage on first use and writing
 * it back when it changes. GetConfig reads storage once, falls back to a default AppConfig when
 * storage returns null, and hands out copies of the cached value. SaveConfig does nothing when the
 * new configuration equals the cache. Otherwise it stores a copy, pushes the reports, location and
 * crash switches to the three providers, and then persists the configuration under the same key
 * that GetConfig reads.
 */
using System;
using System.Threading.Tasks;
using Tracking;
using JetBrains.Annotations;

namespace Configuration.Loading
{
    internal class ConfigurationLoader : IRemoteConfig
    {
        private const string FileName = "Yandex.Metrica.Config";

        private readonly IConfigStorage<AppConfig> _storage;
        private readonly IApiKeyProvider _apiKeyProvider;
        private readonly ILocationProvider _locationProvider;
        private readonly IApplicationLifetimeSource _applicationLifetimeEventSource;

        /// <summary>
        /// Null until the first GetConfig or a differing SaveConfig. Callers only ever receive
        /// copies of it.
        /// </summary>
        private AppConfig _cache;

        public ConfigurationLoader(
            [NotNull] IConfigStorage<AppConfig> storage,
            [NotNull] IApiKeyProvider apiKeyProvider,
            [NotNull] ILocationProvider locationProvider,
            [NotNull] IApplicationLifetimeSource applicationLifetimeEventSource
        )
        {
            if (storage == null)
            {
                throw new ArgumentNullException(Strings.ErrorMessages.StringAt17());
            }

            if (apiKeyProvider == null)
            {
                throw new ArgumentNullException(Strings.ErrorMessages.StringAt18());
            }

            if (locationProvider == null)
            {
                throw new ArgumentNullException(Strings.ErrorMessages.StringAt19());
            }

            if (applicationLifetimeEventSource == null)
            {
                throw new ArgumentNullException(Strings.ErrorMessages.StringAt20());
            }

            _storage = storage;
            _apiKeyProvider = apiKeyProvider;
            _locationProvider = locationProvider;
            _applicationLifetimeEventSource = applicationLifetimeEventSource;
        }

        public async Task<AppConfig> GetConfig()
        {
            if (_cache == null)
            {
                _cache = await GetConfigurationFromStorage();
            }

            // Returning a copy keeps caller edits out of the cache, so SaveConfig's equality check
            // compares against the last saved state.
            return _cache.Copy();
        }

        private async Task<AppConfig> GetConfigurationFromStorage()
        {
            var configuration = await _storage.Get(Strings.ErrorMessages.StringAt21());
            // Falling back to defaults means the cache is never null after the first read.
            return configuration ?? new AppConfig();
        }

        public async Task SaveConfig(AppConfig configuration)
        {
            // An equal configuration leaves the providers and storage untouched.
            if (configuration.Equals((object)_cache))
            {
                return;
            }

            _cache = configuration.Copy();
            _apiKeyProvider.SetReportsEnabled(configuration.ReportsEnabled());
            _locationProvider.IsEnabled = configuration.LocationEnabled();
            _applicationLifetimeEventSource.ExceptionInterceptionEnabled = configuration.CrashesEnabled();

            // Storage is written last, after the providers already reflect the new settings.
            await _storage.Put(Strings.ErrorMessages.StringAt21(), configuration);
        }
    }
}
