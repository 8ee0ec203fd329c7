using System;
using System.Globalization;
using System.IO;

namespace Configuration.Loading
{
    /// <summary>
    /// A point in time of the report: key 8 the Unix time in seconds, key 16 the UTC offset in
    /// seconds. It is read and written as the other messages of Recording are.
    /// </summary>
    internal class TimeStamp
    {
        public ulong Timestamp { get; set; }

        public int UtcOffset { get; set; }

        public ulong GetValue()
        {
            return Timestamp;
        }

        /// <summary>
        /// Reads a length-prefixed TimeStamp.
        /// </summary>
        public static TimeStamp ParseDelimited(Stream stream)
        {
            TimeStamp instance = new TimeStamp();
            MergeDelimitedFrom(stream, instance);
            return instance;
        }

        /// <summary>
        /// Merges a length-prefixed TimeStamp into the instance.
        /// </summary>
        public static TimeStamp MergeDelimitedFrom(Stream stream, TimeStamp instance)
        {
            long limit = WireCodec.ReadUInt32(stream);
            limit += stream.Position;
            while (stream.Position < limit)
            {
                int keyByte = stream.ReadByte();
                switch (keyByte)
                {
                    case -1:
                        throw new EndOfStreamException();
                    case 8:
                        instance.Timestamp = WireCodec.ReadUInt64(stream);
                        continue;
                    case 16:
                        instance.UtcOffset = WireCodec.ReadInt32(stream);
                        continue;
                    default:
                        WireCodec.SkipField(stream, WireCodec.ReadKey((byte)keyByte, stream));
                        continue;
                }
            }
            if (stream.Position != limit)
                throw new InvalidOperationException();
            return instance;
        }

        /// <summary>
        /// Writes the fields without a length prefix; the caller adds it.
        /// </summary>
        public static void WriteTo(Stream stream, TimeStamp instance)
        {
            stream.WriteByte(8);
            WireCodec.WriteUInt64(stream, instance.Timestamp);
            stream.WriteByte(16);
            WireCodec.WriteInt32(stream, instance.UtcOffset);
        }
    }

    /// <summary>
    /// Unix time in whole seconds.
    /// </summary>
    internal static class TimeConverter
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A local or unspecified time is taken as local and converted to UTC first.
        /// </summary>
        public static ulong ToTimestamp(DateTime time)
        {
            return (ulong)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        public static DateTime ToDateTime(ulong timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }
    }

    /// <summary>
    /// The locale label of a session, e.g. "ru-RU".
    /// </summary>
    internal static class LocaleFormatter
    {
        public static string Format(CultureInfo culture)
        {
            return culture.Name;
        }
    }
}
