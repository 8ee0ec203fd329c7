/*
 * Builds a fresh sample on each request, stamped with the current time, the current UI culture
 * label, a network snapshot and an empty annotation list. No sample is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Configuration.Loading;
using JetBrains.Annotations;
using Strings;
using Tracking;
using Sample = Tracking.Recording.Sample;

namespace App.Lifecycle
{
    [UsedImplicitly]
    internal class SessionFactory : IItemStore
    {
        private readonly ISnapshotSource snapshotSource;
        private readonly IRemoteConfig remoteConfig;
        /// <summary>
        /// Both dependencies are required, and a null for either throws before any field is
        /// assigned.
        /// </summary>
        public SessionFactory([NotNull] ISnapshotSource networkInfoProvider, [NotNull] IRemoteConfig configRepository)
        {
            if (networkInfoProvider == null)
            {
                throw new ArgumentNullException(ErrorMessages.StringAt60());
            }
            if (configRepository == null)
            {
                throw new ArgumentNullException(ErrorMessages.StringAt27());
            }
            snapshotSource = networkInfoProvider;
            remoteConfig = configRepository;
        }
        public async Task<Sample> GetItem()
        {
            DateTimeOffset now = DateTimeOffset.Now;
            // One timestamp serves as both the sample time and the location stamp, so the two
            // always agree.
            ulong sessionTime = TimeConverter.ToTimestamp(now.UtcDateTime);
            Sample session = new Sample();
            session.Time(sessionTime);
            Sample.Location location = new Sample.Location();
            location.Label(LocaleFormatter.Format(CultureInfo.CurrentUICulture));
            location.Reading(snapshotSource.TakeSnapshot());
            TimeStamp timestamp = new TimeStamp();
            timestamp.Timestamp = sessionTime;
            // The offset is stored in whole seconds: UTC+03:00 gives 10800 and UTC-05:30 gives
            // -19800.
            timestamp.UtcOffset = (int)now.Offset.TotalSeconds;
            location.Stamp(timestamp);
            session.Fix(location);
            // The sample starts with an empty annotation list rather than null.
            session.Annotations(new List<Sample.Annotation>());
            return session;
        }
		
		public async Task SaveItem(Sample session)
		{
		}
	}
}
