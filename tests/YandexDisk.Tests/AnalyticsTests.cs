/*
 * Tests the analytics library through the session file it writes, the bootstrapper's key checks,
 * and the Recording and Sample serialization. StoredSessions reads that file as a run of
 * length-delimited Sample records, which lets the first test find the session holding its events.
 * The first test relies on its call order: start, report events and an error, flush the buffer,
 * then start again within the session timeout and report more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Configuration.Loading;
using Tracking;
using Windows.Storage;
using Xunit;
using Yandex.Metrica;
using Sample = Tracking.Recording.Sample;

namespace YandexDisk.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Reads delimited Samples one after another from the file the string accessor names in the
        /// local folder. ParseDelimited advances the stream, so the loop stops at its length.
        /// </summary>
        static List<Sample> StoredSessions()
        {
            var sessions = new List<Sample>();
            using (var stream = File.OpenRead(Path.Combine(ApplicationData.Current.LocalFolder.Path, Strings.ErrorMessages.StringAt55())))
                while (stream.Position < stream.Length)
                    sessions.Add(Sample.ParseDelimited(stream));
            return sessions;
        }

        [Fact]
        public void EventsAndErrorsAreStoredInTheirSessionAndARestartResumesIt()
        {
            YandexMetrica.Start(0U);
            YandexMetrica.CustomAppVersion = new Version(1, 5);
            YandexMetrica.ReportEvent("first");
            YandexMetrica.ReportError("failed", new InvalidOperationException("broken"));
            YandexMetrica.ReportEvent("second");
            YandexMetrica.SendEventsBuffer();

            // Single requires exactly one stored session to contain "first", even if sessions from
            // other starts are in the file.
            var session = StoredSessions().Single(s => s.Annotations().Any(a => a.Label() == "first"));
            // Annotations stored in the session before "first" are dropped, so indexes 0 to 2 are
            // this test's events.
            var annotations = session.Annotations().SkipWhile(a => a.Label() != "first").ToList();
            Assert.Equal(new[] { "first", "failed", "second" }, annotations.Select(a => a.Label()));
            // Start values are compared with the first one. The offsets 0, 1, 2 show that the
            // error takes its own number between the two events.
            Assert.Equal(new ulong[] { 0, 1, 2 }, annotations.Select(a => a.Start() - annotations[0].Start()));
            Assert.Contains("broken", annotations[1].Description());
            // The error is stored with a different Kind from an ordinary event.
            Assert.NotEqual(annotations[0].Kind(), annotations[1].Kind());

            // The app starts again within the session timeout: the session goes on with its numbers.
            YandexMetrica.Start(0U);
            YandexMetrica.ReportEvent("after restart");
            YandexMetrica.ReportExit();
            // The restarted session is found by having the same Time as the first one, which
            // proves it was resumed rather than opened anew.
            var resumed = StoredSessions().Single(s => s.Time() == session.Time());
            Assert.Equal("after restart", resumed.Annotations().Last().Label());
            // Numbering continues across the restart. If "second" had start 12, "after restart"
            // gets 13.
            Assert.Equal(annotations[2].Start() + 1, resumed.Annotations().Last().Start());
        }

        [Fact]
        public void BootstrapperRejectsAnEmptyOrNonNumericKey()
        {
            var bootstrapper = new Bootstrapper();
            // A whitespace-only key throws InvalidOperationException and a negative number throws
            // FormatException. Neither sets the property, so it stays null.
            Assert.Throws<InvalidOperationException>(() => bootstrapper.ApiKey = " ");
            Assert.Throws<FormatException>(() => bootstrapper.ApiKey = "-1");
            Assert.Null(bootstrapper.ApiKey);
        }

        [Fact]
        public void RecordingRoundTripsAndATruncatedStreamIsRejected()
        {
            // The sample uses a negative UTC offset, a negative altitude and a non-ASCII label, so
            // the round trip covers signed fields and multi-byte UTF-8 text.
            var location = new Sample.Location();
            location.Stamp(new TimeStamp { Timestamp = 1700000000, UtcOffset = -19800 });
            location.Label("ru-RU");
            var coordinate = new Recording.Coordinate();
            coordinate.Latitude(55.75);
            coordinate.Altitude(-5);
            location.Position(coordinate);
            var sample = new Sample();
            sample.Time(1700000000);
            sample.Fix(location);
            var annotation = new Sample.Annotation();
            annotation.Start(7);
            annotation.Label("é event");
            sample.Annotations(new List<Sample.Annotation> { annotation });
            var recording = Recording.CreateFromSamples(new List<Sample> { sample });

            var bytes = Recording.ToByteArray(recording);
            var parsed = Recording.Parse(bytes);
            // Serializing the parsed recording again must give the same bytes, which checks that
            // no field is lost or changed.
            Assert.Equal(bytes, Recording.ToByteArray(parsed));
            var fix = parsed.Samples()[0].Fix();
            Assert.Equal(-19800, fix.Stamp().UtcOffset);
            Assert.Equal(-5, fix.Position().Altitude());
            Assert.Equal("é event", parsed.Samples()[0].Annotations()[0].Label());

            var delimited = new MemoryStream();
            Sample.WriteDelimitedTo(delimited, sample);
            // Dropping the last 3 bytes leaves fewer bytes than the length prefix promises, so
            // parsing runs past the end and throws EndOfStreamException.
            var truncated = new MemoryStream(delimited.ToArray(), 0, (int)delimited.Length - 3);
            Assert.Throws<EndOfStreamException>(() => Sample.ParseDelimited(truncated));
        }
    }
}
