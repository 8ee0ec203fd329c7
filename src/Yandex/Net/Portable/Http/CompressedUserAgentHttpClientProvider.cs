/*
 * Builds the HTTP client for the app's requests. UserAgentStringBuilder joins the application
 * identity and the device values into one header value. The provider creates a single HttpClient
 * on first use, with that header and with automatic gzip and deflate decompression. Every caller
 * of GetHttpClient then shares that one client.
 */
using System;
using System.Net;
using System.Net.Http;
using Yandex.App.Interfaces;
using Yandex.Hardware;

namespace Yandex.Net.Portable.Http
{
    public interface IHttpClientProvider
    {
        HttpClient GetHttpClient();
    }

    public interface IUserAgentStringBuilder
    {
        string GetUserAgentString();
    }

    /// <summary>
    /// "Name/version (platform; maker model; OS version)".
    /// </summary>
    public class UserAgentStringBuilder : IUserAgentStringBuilder
    {
        private readonly IApplicationIdentity _applicationIdentity;
        private readonly IDeviceInfo _deviceInfo;

        public UserAgentStringBuilder(IApplicationIdentity applicationIdentity, IDeviceInfo deviceInfo)
        {
            _applicationIdentity = applicationIdentity;
            _deviceInfo = deviceInfo;
        }

        public string GetUserAgentString()
        {
            // The device values are read on each call. For example, name "App", version "2.1",
            // platform "WP8", maker "Maker" and model "Model" give "App/2.1 (WP8; Maker Model;
            // 8.0)".
            return string.Format("{0}/{1} ({2}; {3} {4}; {5})", _applicationIdentity.UserAgentApplicationName,
                _applicationIdentity.ApplicationVersion, _applicationIdentity.Platform,
                _deviceInfo.GetDeviceManufacturer(), _deviceInfo.GetDeviceName(), _deviceInfo.OSVersion);
        }
    }

    /// <summary>
    /// One client that asks for gzip or deflate replies and sends the app's User-Agent.
    /// </summary>
    public class CompressedUserAgentHttpClientProvider : IHttpClientProvider
    {
        private readonly Lazy<HttpClient> _client;

        public CompressedUserAgentHttpClientProvider(IUserAgentStringBuilder userAgentStringBuilder)
        {
            // Lazy defers building the user agent, and so the device reads, until the first
            // GetHttpClient. Its default thread-safe mode creates exactly one client.
            _client = new Lazy<HttpClient>(() =>
            {
                // With AutomaticDecompression set, the handler sends Accept-Encoding for gzip and
                // deflate and unpacks the replies itself.
                var client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
                // The value is added without header parsing, so a device name the parser would
                // reject does not throw.
                client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgentStringBuilder.GetUserAgentString());
                return client;
            });
        }

        public HttpClient GetHttpClient()
        {
            return _client.Value;
        }
    }
}
