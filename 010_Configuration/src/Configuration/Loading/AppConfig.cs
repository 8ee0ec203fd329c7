using System.IO;

namespace Configuration.Loading
{
    /// <summary>
    /// The analytics settings and the state of the current session, kept in one stored file. Two
    /// configs with the same values are equal; A() gives a copy.
    /// </summary>
    internal class AppConfig
    {
        public enum PolicyKind
        {
            Default = 0,
        }

        private ulong sessionId;
        private ulong eventNumber;
        private ulong backgroundEventNumber;
        private ulong lastActivityTime;
        private bool reportsEnabled = true;
        private bool locationEnabled = true;
        private bool crashesEnabled = true;

        public AppConfig A()
        {
            return (AppConfig)MemberwiseClone();
        }

        /// <summary>Whether events are reported.</summary>
        public bool d()
        {
            return reportsEnabled;
        }

        /// <summary>Whether the location is tracked.</summary>
        public bool F()
        {
            return locationEnabled;
        }

        /// <summary>Whether unhandled exceptions are captured.</summary>
        public bool f()
        {
            return crashesEnabled;
        }

        public ulong GetSessionId() { return sessionId; }
        public void SetSessionId(ulong value) { sessionId = value; }
        public ulong GetEventNumber() { return eventNumber; }
        public void SetEventNumber(ulong value) { eventNumber = value; }
        public ulong GetBackgroundEventNumber() { return backgroundEventNumber; }
        public void SetBackgroundEventNumber(ulong value) { backgroundEventNumber = value; }
        public ulong GetLastActivityTime() { return lastActivityTime; }
        public void SetLastActivityTime(ulong value) { lastActivityTime = value; }

        /// <summary>
        /// Events are reported by the app in the foreground only; the background tasks report none.
        /// </summary>
        public bool IsInBackground() { return false; }

        public override bool Equals(object obj)
        {
            var other = obj as AppConfig;
            return other != null && sessionId == other.sessionId && eventNumber == other.eventNumber
                && backgroundEventNumber == other.backgroundEventNumber && lastActivityTime == other.lastActivityTime
                && reportsEnabled == other.reportsEnabled
                && locationEnabled == other.locationEnabled && crashesEnabled == other.crashesEnabled;
        }

        public override int GetHashCode()
        {
            return sessionId.GetHashCode() ^ eventNumber.GetHashCode() ^ lastActivityTime.GetHashCode();
        }

        /// <summary>
        /// The stored form: every field as a varint, in order.
        /// </summary>
        internal class Codec : IStreamCodec<AppConfig>
        {
            public void Write(Stream stream, AppConfig value)
            {
                WireCodec.A(stream, value.sessionId);
                WireCodec.A(stream, value.eventNumber);
                WireCodec.A(stream, value.backgroundEventNumber);
                WireCodec.A(stream, value.lastActivityTime);
                WireCodec.A(stream, value.reportsEnabled);
                WireCodec.A(stream, value.locationEnabled);
                WireCodec.A(stream, value.crashesEnabled);
            }

            public AppConfig Read(Stream stream)
            {
                return new AppConfig
                {
                    sessionId = WireCodec.f(stream),
                    eventNumber = WireCodec.f(stream),
                    backgroundEventNumber = WireCodec.f(stream),
                    lastActivityTime = WireCodec.f(stream),
                    reportsEnabled = WireCodec.G(stream),
                    locationEnabled = WireCodec.G(stream),
                    crashesEnabled = WireCodec.G(stream)
                };
            }
        }
    }

    /// <summary>
    /// Told whether events are reported under the API key.
    /// </summary>
    internal interface IApiKeyProvider
    {
        void A(bool reportsEnabled);
    }

    /// <summary>
    /// Marks a required parameter or result.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    internal class ConfigAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Marks a value read from the wire that may be null.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    internal class WireCodecAttribute : System.Attribute
    {
    }
}

namespace B
{
    /// <summary>Results of jobs of the reporting service that this app does not run.</summary>
    internal class PayloadResult
    {
    }

    internal class JobResult
    {
    }
}

namespace Tracking
{
    internal class PackageInfo
    {
    }

    internal class RecordSet
    {
    }
}
