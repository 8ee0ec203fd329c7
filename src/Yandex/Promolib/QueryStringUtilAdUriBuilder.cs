/*
 * Builds the ad URLs as strings. The campaign-list URL comes from the root host plus the startup
 * parameters. Banner and report URLs come from the hosts in the ad host provider plus the campaign
 * id, UUID and app id. Hosts, UUID and startup parameters are read on every call, while the
 * product id is copied once in the constructor.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using Yandex.App.Information.Interfaces;
using Yandex.App.Startup;
using Yandex.Promolib.Models;
using Yandex.WebUtils;

namespace Yandex.Promolib
{
    public class QueryStringUtilAdUriBuilder : IAdUriBuilder
    {
        private readonly IAdRootHostProvider _rootHostProvider;
        private readonly IAdHostProvider _adHostProvider;
        private readonly IStartupParametersProvider _startupParametersProvider;
        private readonly IUuidProvider _uuidProvider;
        private readonly string _productId;

        public QueryStringUtilAdUriBuilder([NotNull] IAdRootHostProvider rootHostProvider, [NotNull] IAdHostProvider adHostProvider, [NotNull] IStartupParametersProvider startupParametersProvider, [NotNull] IUuidProvider uuidProvider, [NotNull] IManifestInformationProvider manifestInformationProvider)
        {
            if (rootHostProvider == null) throw new ArgumentNullException("rootHostProvider");
            if (adHostProvider == null) throw new ArgumentNullException("adHostProvider");
            if (startupParametersProvider == null) throw new ArgumentNullException("startupParametersProvider");
            if (uuidProvider == null) throw new ArgumentNullException("uuidProvider");
            if (manifestInformationProvider == null) throw new ArgumentNullException("manifestInformationProvider");
            _rootHostProvider = rootHostProvider;
            _adHostProvider = adHostProvider;
            _startupParametersProvider = startupParametersProvider;
            _uuidProvider = uuidProvider;
            // Copied once here and reused by every banner and report URL built by this instance.
            _productId = manifestInformationProvider.Info.ProductId;
        }

        public string GetAdsUri()
        {
            var parameters = _startupParametersProvider.GetStartupParameters();
            // The root host is used as is, and the startup parameters become its query string,
            // with "?" passed to ToQueryString as the separator.
            return _rootHostProvider.GetAdsHost() + QueryStringUtil.ToQueryString(parameters, "?");
        }

        public string GetBannerUri(AdCampaign campaign)
        {
            var parameters = new Dictionary<string, object>
            {
                {"campaign_id", campaign.Id},
                {"uuid", _uuidProvider.UUID},
                {"app_id", _productId}
            };
            // A null banner host concatenates as an empty string, so the result then starts with
            // the bare "/banner" path and has no host.
            return _adHostProvider.GetBannerHost() + "/banner" + QueryStringUtil.ToQueryString(parameters, "?");
        }

        public string GetReportUri(AdCampaign campaign, UserAction action, TimeSpan actionTime, uint exposureNumber)
        {
            var parameters = new Dictionary<string, object>
            {
                {"campaign_id", campaign.Id},
                {"reaction", GetReaction(action)},
                {"reaction_time", Math.Round(actionTime.TotalSeconds)},
                {"exposure_num", exposureNumber},
                {"uuid", _uuidProvider.UUID},
                {"app_id", _productId}
            };
            // As with the banner URL, a null report host leaves a string that starts with
            // "/report".
            return _adHostProvider.GetReportHost() + "/report" + QueryStringUtil.ToQueryString(parameters, "?");
        }

        /// <summary>
        /// Turns each known UserAction into the word sent as "reaction". Any other value, such as
        /// an undefined integer cast to the enum, throws ArgumentOutOfRangeException, so no report
        /// URL is returned.
        /// </summary>
        private static string GetReaction(UserAction action)
        {
            switch (action)
            {
                case UserAction.None:
                    return "none";
                case UserAction.Close:
                    return "close";
                case UserAction.Click:
                    return "click";
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

    }
}
