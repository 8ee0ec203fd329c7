using System;
using System.Threading.Tasks;
using Tracking;

namespace Configuration.Loading
{
    internal class ConfigurationLoader : ConfigurationSourceBase
    {
        private const string FileName = "Yandex.Metrica.Config";

        private readonly IConfigStorage<AppConfig> _storage;
        private readonly IApiKeyProvider _apiKeyProvider;
        private readonly ILocationProvider _locationProvider;
        private readonly IApplicationLifetimeSource _applicationLifetimeEventSource;

        private AppConfig _cache;

        public ConfigurationLoader(
            [N] IConfigStorage<AppConfig> storage,
            [N] IApiKeyProvider apiKeyProvider,
            [N] ILocationProvider locationProvider,
            [N] IApplicationLifetimeSource applicationLifetimeEventSource
        )
        {
            // All four dependencies are required; any null fails construction.
            if (storage == null)
            {
                throw new ArgumentNullException(Resources.ErrorMessages.i());
            }

            if (apiKeyProvider == null)
            {
                throw new ArgumentNullException(Resources.ErrorMessages.J());
            }

            if (locationProvider == null)
            {
                throw new ArgumentNullException(Resources.ErrorMessages.j());
            }

            if (applicationLifetimeEventSource == null)
            {
                throw new ArgumentNullException(Resources.ErrorMessages.K());
            }

            _storage = storage;
            _apiKeyProvider = apiKeyProvider;
            _locationProvider = locationProvider;
            _applicationLifetimeEventSource = applicationLifetimeEventSource;
        }

        public async Task<AppConfig> GetConfigAsync()
        {
            // Storage is read only on first use; later calls reuse the cache.
            if (_cache == null)
            {
                _cache = await GetConfigurationFromStorage();
            }

            // Callers get a copy, so editing it leaves the cache untouched until saved.
            return _cache.A();
        }

        private async Task<AppConfig> GetConfigurationFromStorage()
        {
            var configuration = await _storage.A(Resources.ErrorMessages.k());
            // Nothing stored yet means starting with defaults.
            return configuration ?? new AppConfig();
        }

        public async Task SaveConfigAsync(AppConfig configuration)
        {
            // An unchanged set is neither pushed to the providers nor written to storage again.
            if (configuration.Equals((object)_cache))
            {
                return;
            }

            // The cache keeps its own copy, so later changes to the caller's object cannot alter
            // it.
            _cache = configuration.A();
            // Providers are updated before the write, so they already see the new values while
            // storage is awaited.
            _apiKeyProvider.A(configuration.d());
            _locationProvider.A(configuration.F());
            _applicationLifetimeEventSource.A(configuration.f());

            await _storage.A(Resources.ErrorMessages.k(), configuration);
        }
    }
}
