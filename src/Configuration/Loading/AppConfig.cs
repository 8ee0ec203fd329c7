using System.IO;

namespace Configuration.Loading
{
    /// <summary>
    /// The analytics settings and the state of the current session, kept in one stored file. Two
    /// configs with the same values are equal; Copy() gives a copy.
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

        public AppConfig Copy()
        {
            return (AppConfig)MemberwiseClone();
        }

        /// <summary>Whether events are reported.</summary>
        public bool ReportsEnabled()
        {
            return reportsEnabled;
        }

        /// <summary>Whether the location is tracked.</summary>
        public bool LocationEnabled()
        {
            return locationEnabled;
        }

        /// <summary>Whether unhandled exceptions are captured.</summary>
        public bool CrashesEnabled()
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
                WireCodec.WriteUInt64(stream, value.sessionId);
                WireCodec.WriteUInt64(stream, value.eventNumber);
                WireCodec.WriteUInt64(stream, value.backgroundEventNumber);
                WireCodec.WriteUInt64(stream, value.lastActivityTime);
                WireCodec.WriteBool(stream, value.reportsEnabled);
                WireCodec.WriteBool(stream, value.locationEnabled);
                WireCodec.WriteBool(stream, value.crashesEnabled);
            }

            public AppConfig Read(Stream stream)
            {
                return new AppConfig
                {
                    sessionId = WireCodec.ReadUInt64(stream),
                    eventNumber = WireCodec.ReadUInt64(stream),
                    backgroundEventNumber = WireCodec.ReadUInt64(stream),
                    lastActivityTime = WireCodec.ReadUInt64(stream),
                    reportsEnabled = WireCodec.ReadBool(stream),
                    locationEnabled = WireCodec.ReadBool(stream),
                    crashesEnabled = WireCodec.ReadBool(stream)
                };
            }
        }
    }

    /// <summary>
    /// Told whether events are reported under the API key.
    /// </summary>
    internal interface IApiKeyProvider
    {
        void SetReportsEnabled(bool reportsEnabled);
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
