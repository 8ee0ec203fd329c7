/*
 * Fills the IoC container for the promo library by mapping each interface to an implementation: UI
 * dispatching, file storage, device data, campaign persistence and XML serialization, the ad HTTP
 * client with its URI and host providers, and startup, identity and user-agent details. Two
 * registrations pass extra arguments, and one PromoUuidRepository instance is registered under two
 * interfaces.
 */
using Yandex.App;
using Yandex.App.Information.Interfaces;
using Yandex.App.Information;
using Yandex.App.Interfaces;
using Yandex.App.Startup;
using Yandex.Hardware;
using Yandex.IO;
using Yandex.Ioc;
using Yandex.Net.Portable.Http;
using Yandex.Promolib.DTO;
using Yandex.Serialization;
using Yandex.Serialization.Interfaces;
using Yandex.Threading;
using Yandex.Threading.Interfaces;

namespace Yandex.Promolib
{
	public class PromolibInitializer : IocInitializer
	{
		protected override void Initialize()
		{
			Container.Register<IUiDispatcher, UiDispatcher>();
			Container.Register<IAsyncFileStorage, AsyncCachedDirectoryIsolatedStorage>();
			Container.Register<IDeviceInfo, WpDeviceInfo>();
			// Registered through a factory as a singleton, so all consumers share one dictionary.
			Container.Register<System.Collections.Generic.IDictionary<string, bool>, System.Collections.Generic.Dictionary<string, bool>>(() => new System.Collections.Generic.Dictionary<string, bool>(), null, true);
			Container.Register<IPath, Path>();
            // One object is created here and registered as an instance under both IUuidProvider
            // and IUuidRepository, so both interfaces resolve to the same object and share its
            // state.
            var promoUuidRepository = new PromoUuidRepository();
            Container.RegisterInstance<IUuidProvider>(promoUuidRepository);
		    Container.RegisterInstance<IUuidRepository>(promoUuidRepository);
            Container.Register<ICampaignsManager, CampaignsManager>();
            Container.Register<ICampaignStatusProvider, AsyncRepositoryCampaignStatusProvider>();
			Container.Register<IAsyncRepositoryBase<Models.Campaigns>, AsyncRepositoryBase<Models.Campaigns>>();
			Container.Register<IGenericXmlSerializer<Models.Campaigns>, GenericXmlSerializer<Models.Campaigns>>();
			Container.Register<IAdClient, AdClient>();
			Container.Register<IAdUriBuilder, QueryStringUtilAdUriBuilder>();
			Container.Register<IAdRootHostProvider, ProductionAdRootHostProvider>();
            // A singleton, like the dictionary: the hosts that one AdClient stores are read by the
            // uri builder of another.
            Container.Register<IAdHostProvider, InMemoryAdHostProvider>(null, true);
			Container.Register<IAdsConverter, AdsConverter>();
			Container.Register<IStartupParametersProvider, StartupV2ParametersProvider>();
			Container.Register<IHttpClientProvider, CompressedUserAgentHttpClientProvider>();
			Container.Register<IUserAgentStringBuilder, UserAgentStringBuilder>();
			Container.Register<IApplicationIdentity, EntryPointAssemblyIdentity>();
			Container.Register<IManifestInformationProvider, ManifestInformationProvider>();
			// The ads and banner DTOs are each read by their own closed GenericXmlSerializer,
			// registered under IDeserializer for that type.
			Container.Register<IDeserializer<ads>, GenericXmlSerializer<ads>>();
			Container.Register<IDeserializer<banner>, GenericXmlSerializer<banner>>();
		}
	}
}
