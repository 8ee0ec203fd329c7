/*
 * Records the app's analytics events and errors. Start builds the session manager, config loader,
 * location tracker and key provider, and every later call is chained onto one shared task, so
 * queued work runs one item at a time in call order. ReportEvent and ReportError become
 * annotations passed to the session manager. SendEventsBuffer and ReportExit both flush: they save
 * the last activity time, write the sessions and block the caller until that step is done. Calls
 * queued before Start's work find no session manager and do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using App.Lifecycle;
using Configuration.Loading;
using Tracking;
using Sample = Tracking.Recording.Sample;

namespace Yandex.Metrica
{
    /// <summary>
    /// The app's analytics: events and errors become annotations of the current session, kept on the
    /// phone. Calls run one after another in the order made; SendEventsBuffer and ReportExit return
    /// once everything before them is stored.
    /// </summary>
    public static class YandexMetrica
    {
        private static readonly object Lock = new object();
        /// <summary>
        /// The chain starts already completed, so the first queued item can run at once; each
        /// Enqueue puts new work after the current tail.
        /// </summary>
        private static Task _queue = Task.CompletedTask;
        private static SessionManager _sessionManager;
        private static IRemoteConfig _config;
        private static ILocationProvider _locationProvider;
        private static ApiKeyProvider _apiKeyProvider;

        /// <summary>
        /// The app version sent with the sessions, when it differs from the assembly's.
        /// </summary>
        public static Version CustomAppVersion { get; set; }

        /// <summary>
        /// Starts tracking under the key: resumes the stored session unless it timed out.
        /// </summary>
        public static void Start(uint apiKey)
        {
            // Everything is built inside the queue, so reports made after Start always see the
            // objects it creates.
            Enqueue(() =>
            {
                var host = new PhoneAppHost();
                _locationProvider = new LocationTracker();
                _apiKeyProvider = new ApiKeyProvider(apiKey);
                var config = new ConfigurationLoader(new FileStore<AppConfig>(new AppConfig.Codec()), _apiKeyProvider, _locationProvider, host);
                _config = config;
                _sessionManager = new SessionManager(new SessionFactory(new NetworkSnapshotSource(), config),
                    config, new SessionStore(new FileStore<List<Sample>>(new SamplesCodec())), new SessionRequestParameters(apiKey));
                // Errors the host reports as unhandled are queued as error annotations like any
                // other report.
                host.UnhandledError += (sender, e) => ReportError(e.Error.Message, e.Error);
                // The returned task is this item's queue entry, so later calls wait until it
                // completes.
                return _sessionManager.SetStrict(false);
            });
        }

        public static void ReportEvent(string name)
        {
            // Events use kind First and have no description.
            Report(Sample.Annotation.AnnotationKind.First, name, null);
        }

        public static void ReportError(string message, Exception ex)
        {
            // Errors use kind Second, with the exception's full ToString text as the description.
            Report(Sample.Annotation.AnnotationKind.Second, message, ex.ToString());
        }

        /// <summary>
        /// Stores the session's events; the app is going to the background.
        /// </summary>
        public static void SendEventsBuffer()
        {
            Flush();
        }

        /// <summary>
        /// Stores the session's events; the app is closing.
        /// </summary>
        public static void ReportExit()
        {
            Flush();
        }

        private static void Report(Sample.Annotation.AnnotationKind kind, string label, string description)
        {
            Enqueue(async () =>
            {
                // Reports are dropped when Start has not run yet or reporting has been turned off
                // on the key provider.
                if (_sessionManager == null || !_apiKeyProvider.ReportsEnabled)
                    return;
                var annotation = new Sample.Annotation();
                annotation.Kind(kind);
                annotation.Label(label);
                annotation.Description(description);
                // Location details are loaded when the item runs, not when the report was made.
                annotation.Position(await _locationProvider.LoadDetails());
                await _sessionManager.ProcessItems(new[] { annotation });
            });
        }

        /// <summary>
        /// Records the last activity, which a restart within the session timeout resumes from, and
        /// writes the sessions.
        /// </summary>
        private static void Flush()
        {
            Task flushed = Enqueue(async () =>
            {
                if (_sessionManager == null)
                    return;
                AppConfig config = await _config.GetConfig();
                config.SetLastActivityTime(TimeConverter.ToTimestamp(DateTime.UtcNow));
                await _config.SaveConfig(config);
                await _sessionManager.Flush();
            });
            // Blocks the calling thread until this flush completes. Earlier items finish first
            // because of the queue order.
            flushed.Wait();
        }

        private static Task Enqueue(Func<Task> work)
        {
            lock (Lock)
            {
                // ContinueWith runs the work however the previous item ended, so one failure does
                // not stop later items. Unwrap makes the tail finish when the work's own task
                // finishes, not when work() returns it.
                _queue = _queue.ContinueWith(previous => work()).Unwrap();
                return _queue;
            }
        }

        /// <summary>
        /// ReportsEnabled starts true, and Report checks it each time an item runs.
        /// </summary>
        private class ApiKeyProvider : IApiKeyProvider
        {
            public ApiKeyProvider(uint apiKey)
            {
                ApiKey = apiKey;
                ReportsEnabled = true;
            }

            public uint ApiKey { get; private set; }

            public bool ReportsEnabled { get; private set; }

            public void SetReportsEnabled(bool reportsEnabled)
            {
                ReportsEnabled = reportsEnabled;
            }
        }

        /// <summary>
        /// The phone reports no cellular network details here, so sessions carry no reading.
        /// </summary>
        private class NetworkSnapshotSource : ISnapshotSource
        {
            public Sample.Location.Reading2 TakeSnapshot()
            {
                // Sessions get no cellular reading.
                return null;
            }
        }

        /// <summary>
        /// The request parameters of each session that is not delivered yet, by session id.
        /// </summary>
        private class SessionRequestParameters : IRemoteClient
        {
            private const string Key = "Yandex.Metrica.SessionIDsToRequestParameters";
            private readonly FileStore<Dictionary<ulong, string>> _storage = new FileStore<Dictionary<ulong, string>>(new ParametersCodec());
            private readonly uint _apiKey;
            /// <summary>
            /// Null until GetHeaders first loads it; after that, Send and Deliver change this one
            /// cached dictionary.
            /// </summary>
            private Dictionary<ulong, string> _parameters;

            public SessionRequestParameters(uint apiKey)
            {
                _apiKey = apiKey;
            }

            public async Task Send(Sample session)
            {
                (await GetHeaders())[session.Time()] = "api_key=" + _apiKey + "&app_version=" + (CustomAppVersion ?? typeof(YandexMetrica).Assembly.GetName().Version);
            }

            public async Task Deliver(Sample session)
            {
                (await GetHeaders()).Remove(session.Time());
            }

            public async Task<Dictionary<ulong, string>> GetHeaders()
            {
                // Loads from the store only once; when nothing is stored, it starts with an empty
                // dictionary.
                return _parameters ?? (_parameters = await _storage.Get(Key) ?? new Dictionary<ulong, string>());
            }

            public async Task Ping()
            {
                // Writes the whole cached dictionary to the store under Key.
                await _storage.Put(Key, await GetHeaders());
            }
        }

        private class SamplesCodec : IStreamCodec<List<Sample>>
        {
            public void Write(Stream stream, List<Sample> value)
            {
                // Each sample is written length-delimited, so Read can split the stream back into
                // samples.
                foreach (Sample sample in value)
                    Sample.WriteDelimitedTo(stream, sample);
            }

            public List<Sample> Read(Stream stream)
            {
                var samples = new List<Sample>();
                // Parses until the stream's end, so an empty stream gives an empty list.
                while (stream.Position < stream.Length)
                    samples.Add(Sample.ParseDelimited(stream));
                return samples;
            }
        }

        private class ParametersCodec : IStreamCodec<Dictionary<ulong, string>>
        {
            public void Write(Stream stream, Dictionary<ulong, string> value)
            {
                foreach (var pair in value)
                {
                    // Each entry is its key followed by its value's UTF-8 bytes; Read takes them
                    // back in the same order.
                    WireCodec.WriteUInt64(stream, pair.Key);
                    WireCodec.WriteBytes(stream, System.Text.Encoding.UTF8.GetBytes(pair.Value));
                }
            }

            public Dictionary<ulong, string> Read(Stream stream)
            {
                var value = new Dictionary<ulong, string>();
                while (stream.Position < stream.Length)
                    value[WireCodec.ReadUInt64(stream)] = WireCodec.ReadString(stream);
                return value;
            }
        }
    }
}
