/*
 * Builds the protocol-2 startup parameter map from four injected sources: application identity,
 * manifest, device info and UUID. Each call to GetStartupParameters reads every source anew, so
 * the values reflect their state at that moment. A Version extension formats the compact
 * app_version string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;
using Yandex.App.Information.Interfaces;
using Yandex.App.Interfaces;
using Yandex.Globalization;
using Yandex.Hardware;

namespace Yandex.App.Startup
{
    [UsedImplicitly]
    public class StartupV2ParametersProvider : IStartupParametersProvider
    {
        private const int ProtocolVersion = 2;

        private readonly IDeviceInfo _deviceInfo;
        private readonly IApplicationIdentity _applicationIdentity;
        private readonly IUuidProvider _uuidProvider;
        private readonly IManifestInformationProvider _manifestInformationProvider;

        /// <summary>
        /// All four dependencies are checked here, so a missing one fails at construction and not
        /// at the first GetStartupParameters call.
        /// </summary>
        public StartupV2ParametersProvider(
            [NotNull] IDeviceInfo deviceInfo,
            [NotNull] IApplicationIdentity applicationIdentity,
            [NotNull] IUuidProvider uuidProvider,
            [NotNull] IManifestInformationProvider manifestInformationProvider)
        {
            if (deviceInfo == null) throw new ArgumentNullException("deviceInfo");
            if (applicationIdentity == null) throw new ArgumentNullException("applicationIdentity");
            if (uuidProvider == null) throw new ArgumentNullException("uuidProvider");
            if (manifestInformationProvider == null) throw new ArgumentNullException("manifestInformationProvider");
            _deviceInfo = deviceInfo;
            _applicationIdentity = applicationIdentity;
            _uuidProvider = uuidProvider;
            _manifestInformationProvider = manifestInformationProvider;
        }

        /// <summary>
        /// Returns a new dictionary on each call. The uuid entry may be null, because IUuidProvider
        /// allows it.
        /// </summary>
        public Dictionary<string, object> GetStartupParameters()
        {
            var result = new Dictionary<string, object>();
            result["protocol_version"] = ProtocolVersion;
            result["app_version"] = _applicationIdentity.ApplicationVersion.ToStartupString();
            result["app_version_name"] = _applicationIdentity.ApplicationVersion.ToString();
            result["app_platform"] = _applicationIdentity.Platform;
            result["app_id"] = _manifestInformationProvider.Info.ProductId;
            result["manufacturer"] = _deviceInfo.GetDeviceManufacturer();
            result["model"] = _deviceInfo.GetDeviceName();
            result["os_version"] = _deviceInfo.OSVersion;
            result["screen_width"] = _deviceInfo.ScreenPixelWidth;
            result["screen_height"] = _deviceInfo.ScreenPixelHeight;
            result["scalefactor"] = _deviceInfo.ScaleFactor;
            // The culture is read at call time, so a UI culture change after construction shows up
            // here.
            result["locale"] = CultureInfo.CurrentUICulture.GetSpecificName();
            result["uuid"] = _uuidProvider.UUID;

            return result;
        }
    }

    public static class VersionStringAdapter
    {
        public static string ToStartupString(this Version version)
        {
            if (version == null) throw new ArgumentNullException("version");

            // Joins the major number with a two-digit minor: Major 2, Minor 7 gives "2" + "07" =
            // "207". A minor of 100 or more formats as three digits, and Substring keeps the first
            // two, so Minor 123 gives "12".
            return version.Major.ToString("0") + version.Minor.ToString("00").Substring(0, 2);
        }
    }
}
