/*
 * Keeps recorded samples grouped into sessions, each with numbered annotations, and keeps their
 * stored total size bounded. ProcessItems picks or creates the current session through
 * GetSessionAsync, which checks the stored session id and the inactivity timeout, then stamps and
 * appends incoming annotations. When the running size passes maxSize, or the stored set passes
 * trimThreshold when GetPending first measures it, TrimAsync halves the oldest sessions until the
 * set is near half the threshold. ProcessRange drops sessions and annotations up to a given
 * session id and event number. Both rewrite the repository by clearing it and re-adding the kept
 * list.
 */
namespace App.Lifecycle
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Configuration.Loading;
	using Strings;
	using Tracking;
	using Sample = Tracking.Recording.Sample;
	using Annotation = Tracking.Recording.Sample.Annotation;
	using JetBrains.Annotations;

	internal class SessionManager : IBatchProcessor
	{
		/// <summary>
		/// Size limits compared against ComputeSize results: trimming starts above maxSize during
		/// ProcessItems and aims for trimThreshold / 2.
		/// </summary>
		private readonly int maxSize = 0x300000;
		private readonly int trimThreshold = 0x200000;
		private readonly TimeSpan sessionTimeout = TimeSpan.FromMinutes(10);
		private readonly IItemStore sessionBuilder;
		private readonly IRemoteConfig configRepository;
		private readonly IItemRepository sessionRepository;
		private readonly IRemoteClient requestController;
		private readonly ulong backgroundSessionId;
		/// <summary>
		/// Running total of stored item size; zero makes GetPending measure the stored set again
		/// before using it.
		/// </summary>
		private int currentSize;

		private int CurrentSize
		{
			get { return this.currentSize; }
			set { this.currentSize = value; }
		}

		public SessionManager([NotNull] IItemStore sessionBuilder, [NotNull] IRemoteConfig configRepository, [NotNull] IItemRepository sessionRepository, [NotNull] IRemoteClient sessionsRequestParametersController)
		{
			if (sessionBuilder == null)
			{
				throw new ArgumentNullException(ErrorMessages.StringAt61());
			}
			if (configRepository == null)
			{
				throw new ArgumentNullException(ErrorMessages.StringAt27());
			}
			if (sessionRepository == null)
			{
				throw new ArgumentNullException(ErrorMessages.StringAt62());
			}
			if (sessionsRequestParametersController == null)
			{
				throw new ArgumentNullException(ErrorMessages.StringAt63());
			}
			this.sessionBuilder = sessionBuilder;
			this.configRepository = configRepository;
			this.sessionRepository = sessionRepository;
			this.requestController = sessionsRequestParametersController;
		}

		/// <summary>
		/// With forceNew the stored session is ignored. A nonzero last activity time older than
		/// sessionTimeout selects the background session when in background, or a new session
		/// otherwise. Without a timeout, a positive stored id is looked up, and a missing lookup
		/// also falls through to a new session.
		/// </summary>
		private async Task<Sample> GetSessionAsync(bool forceNew = false)
		{
			AppConfig sessionParameters = await this.configRepository.GetConfig();
			if (forceNew)
			{
				return await this.LoadSessionAsync(sessionParameters);
			}
			ulong sessionId = sessionParameters.GetSessionId();
			ulong lastActivityTime = sessionParameters.GetLastActivityTime();
			DateTime start = TimeConverter.ToDateTime(lastActivityTime);
			Sample session = null;
			// A last activity time of zero never counts as expired.
			bool shouldStartNewSession = (lastActivityTime != 0uL) && (((DateTime.UtcNow - start) > this.sessionTimeout));
			if (shouldStartNewSession)
			{
				if (sessionParameters.IsInBackground())
				{
					session = await this.ResolveSessionAsync(sessionParameters);
				}
			}
			else if (sessionId > 0uL)
			{
				session = await this.sessionRepository.FindItem(sessionId);
			}
			if (session == null)
			{
				session = await this.LoadSessionAsync(sessionParameters);
			}
			return session;
		}

		/// <summary>
		/// Returns the stored background session, or creates, stores and sends one. The background
		/// event counter reset happens only on the passed config object; this method does not save
		/// the config.
		/// </summary>
		private async Task<Sample> ResolveSessionAsync(AppConfig sessionParameters)
		{
			Sample session = await this.sessionRepository.FindItem(this.backgroundSessionId);
			if (session == null)
			{
				session = await this.sessionBuilder.GetItem();
				session.Time(this.backgroundSessionId);
				await this.sessionRepository.AddItem(session);
				sessionParameters.SetBackgroundEventNumber(0uL);
				await this.requestController.Send(session);
			}
			return session;
		}

		/// <summary>
		/// Runs session selection for its side effects; with forceNew true a new session is always
		/// created and recorded.
		/// </summary>
		public async Task SetStrict(bool forceNew)
		{
			await this.GetSessionAsync(forceNew);
		}

		/// <summary>
		/// Records the new session's id and resets both counters in the config, then saves the
		/// config before sending the session.
		/// </summary>
		private async Task<Sample> LoadSessionAsync(AppConfig sessionParameters)
		{
			Sample session = await this.sessionBuilder.GetItem();
			await this.sessionRepository.AddItem(session);
			sessionParameters.SetSessionId(session.Time());
			sessionParameters.SetEventNumber(0uL);
			sessionParameters.SetLastActivityTime(0uL);
			await this.configRepository.SaveConfig(sessionParameters);
			await this.requestController.Send(session);
			return session;
		}

		/// <summary>
		/// Each annotation gets the next event number from the session's counter and the same time
		/// offset from the session start. For example, with a stored counter of 7 and three items,
		/// they get 7, 8 and 9, and 10 is saved back.
		/// </summary>
		public async Task ProcessItems(IEnumerable<Annotation> items)
		{
			Sample session = await this.GetSessionAsync(false);
			await this.sessionBuilder.SaveItem(session);
			AppConfig sessionParameters = await this.configRepository.GetConfig();
			ulong eventNumber = this.GetEventNumber(session, sessionParameters);
			TimeStamp sessionStart = session.Fix().Stamp();
			ulong offset = TimeConverter.ToTimestamp(DateTime.Now) - sessionStart.GetValue();
			using (IEnumerator<Annotation> enumerator = items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Annotation item = enumerator.Current;
					item.Start(eventNumber++);
					item.End(offset);
					session.Annotations().Add(item);
					// The running size grows only by the new items, so it stays an estimate until
					// GetPending or TrimAsync recomputes it.
					this.CurrentSize += item.ComputeSize();
				}
			}
			this.SetEventNumber(session, sessionParameters, eventNumber);
			await this.configRepository.SaveConfig(sessionParameters);
			if (this.CurrentSize > this.maxSize)
			{
				await this.TrimAsync();
			}
		}

		/// <summary>
		/// With a nonzero running size the stored list is returned as is. Otherwise the size is
		/// measured, and only a total above trimThreshold triggers a trim and a fresh read.
		/// </summary>
		public async Task<IList<Sample>> GetPending()
		{
			IList<Sample> sessions = await this.sessionRepository.ListItems();
			if (this.CurrentSize != 0)
			{
				return sessions;
			}
			List<Sample> sessionsList = sessions as List<Sample> ?? sessions.ToList();
			this.CurrentSize = Recording.CreateFromSamples(sessionsList).ComputeSize();
			if (this.CurrentSize <= this.trimThreshold)
			{
				return sessions;
			}
			await this.TrimAsync(this.CurrentSize);
			return await this.sessionRepository.ListItems();
		}

		public async Task<Dictionary<ulong, string>> GetStatuses()
		{
			return await this.requestController.GetHeaders();
		}

		/// <summary>
		/// A size of zero means the caller did not measure the stored set, so it is measured here
		/// first.
		/// </summary>
		private async Task TrimAsync(int size = 0)
		{
			AppConfig parameters = await this.configRepository.GetConfig();
			Sample session = await this.GetSessionAsync(false);
			Sample newSession = await this.ResolveSessionAsync(parameters);
			// Ids of the background and current sessions, which are removed silently rather than
			// delivered when dropped.
			List<ulong> newSessionIdPair = new List<ulong>
			{
				newSession.Time(),
				session.Time()
			};
			IList<Sample> sessions = await this.sessionRepository.ListItems();
			List<Sample> sessionsList = sessions as List<Sample> ?? sessions.ToList();
			if (size == 0)
			{
				size = Recording.CreateFromSamples(sessionsList).ComputeSize();
			}
			int targetSize = this.trimThreshold / 2;
			int previousSize = 0;
			// Stops when the target is reached or a pass leaves the size unchanged, so a list that
			// can no longer shrink does not loop forever.
			while (size > targetSize && size != previousSize)
			{
				this.DropOldest(ref sessionsList, newSessionIdPair);
				previousSize = size;
				size = Recording.CreateFromSamples(sessionsList).ComputeSize();
			}
			// Puts the background and current sessions back, emptied of annotations, if the
			// trimming removed them.
			this.AddCleared(sessionsList, newSession);
			this.AddCleared(sessionsList, session);
			this.CurrentSize = Recording.CreateFromSamples(sessionsList).ComputeSize();
			await this.SaveSessionsAsync(sessionsList);
		}

		/// <summary>
		/// With several sessions, the oldest half (count / 2, so 2 of 5) is delivered unless kept,
		/// then removed. With one session holding 5 annotations, the first 3 ((5 + 1) / 2) are
		/// removed. A session with one or no annotations is removed whole.
		/// </summary>
		private void DropOldest(ref List<Sample> sessions, List<ulong> keptIds)
		{
			int count = sessions.Count;
			if (count > 1)
			{
				for (int j = 0; j != count / 2; j++)
				{
					if (!keptIds.Contains(sessions[j].Time()))
					{
						this.requestController.Deliver(sessions[j]);
					}
				}
				sessions.RemoveRange(0, count / 2);
				return;
			}
			if (count == 1)
			{
				Sample oldest = sessions[0];
				int eventCount = oldest.Annotations().Count;
				if (eventCount > 1)
				{
					oldest.Annotations().RemoveRange(0, (eventCount + 1) / 2);
					return;
				}
				if (oldest.Time() != this.backgroundSessionId)
				{
					this.requestController.Deliver(oldest);
				}
				sessions.RemoveAt(0);
			}
		}

		/// <summary>
		/// Only a session absent from the list is emptied and appended; one already present keeps
		/// its annotations.
		/// </summary>
		private void AddCleared(List<Sample> sessions, Sample session)
		{
			if (!sessions.Contains(session))
			{
				session.Annotations().Clear();
				sessions.Add(session);
			}
		}

		/// <summary>
		/// The repository is cleared first, so it holds exactly the given list afterwards.
		/// </summary>
		private async Task SaveSessionsAsync(List<Sample> sessions)
		{
			await this.sessionRepository.Clear();
			await this.ProcessSessionsAsync(sessions);
		}

		/// <summary>
		/// Sessions before the one with sessionId are dropped, then that session's annotations up
		/// to and including eventNumber. The session is also dropped if that empties it and it is
		/// neither the current nor the background session. Nothing is saved when sessionId is not
		/// stored.
		/// </summary>
		public async Task ProcessRange(ulong sessionId, ulong eventNumber)
		{
			AppConfig sessionParameters = await this.configRepository.GetConfig();
			Sample session = await this.GetSessionAsync(false);
			Sample newSession = await this.ResolveSessionAsync(sessionParameters);
			IEnumerable<Sample> newSessions = await this.GetPending();
			List<Sample> sessions = newSessions as List<Sample> ?? newSessions.ToList();
			if (sessions != null)
			{
				List<ulong> sessionIdPair = new List<ulong>
				{
					newSession.Time(),
					session.Time()
				};
				var found = await this.TryDropOldestAsync(sessions, sessionId, sessionIdPair);
				if (found)
				{
					Sample oldest = sessions[0];
					this.RemoveAnnotationsUntil(oldest, eventNumber);
					if (((oldest.Annotations().Count == 0) && !sessionIdPair.Contains(oldest.Time())))
					{
						await this.requestController.Deliver(oldest);
						sessions.RemoveAt(0);
					}
					this.AddCleared(sessions, newSession);
					this.AddCleared(sessions, session);
					await this.SaveSessionsAsync(sessions);
				}
			}
		}

		/// <summary>
		/// Finds the index of sessionId and delivers and removes everything before it, so the match
		/// ends up at index 0. When there is no match, i equals Count and the list is left
		/// unchanged.
		/// </summary>
		private async Task<bool> TryDropOldestAsync(List<Sample> sessions, ulong sessionId, List<ulong> keptIds)
		{
			int i = 0;
			foreach (Sample item in sessions)
			{
				if (item.Time() == sessionId)
				{
					break;
				}
				i++;
			}
			bool found = i < sessions.Count;
			if (found)
			{
				for (int j = 0; j != i; j++)
				{
					if (!keptIds.Contains(sessions[j].Time()))
					{
						await this.requestController.Deliver(sessions[j]);
					}
				}
				sessions.RemoveRange(0, i);
			}
			return found;
		}

		/// <summary>
		/// With starts 4, 5 and 6 and eventNumber 5, i becomes 1 and two annotations are removed.
		/// When no start matches, nothing is removed.
		/// </summary>
		private void RemoveAnnotationsUntil(Sample session, ulong eventNumber)
		{
			int i = 0;
			foreach (Annotation annotation in session.Annotations())
			{
				if (annotation.Start() == eventNumber)
				{
					break;
				}
				i++;
			}
			if (i < session.Annotations().Count)
			{
				session.Annotations().RemoveRange(0, i + 1);
			}
		}

		private async Task ProcessSessionsAsync(IList<Sample> sessions)
		{
			foreach (Sample session in sessions)
			{
				await this.sessionRepository.AddItem(session);
			}
		}

		/// <summary>
		/// Only the recorded session id and the background id have stored counters. Any other
		/// session starts at zero, and SetEventNumber does not save its counter.
		/// </summary>
		private ulong GetEventNumber(Sample session, AppConfig sessionParameters)
		{
			if (session.Time() == sessionParameters.GetSessionId())
			{
				return sessionParameters.GetEventNumber();
			}
			if (session.Time() == this.backgroundSessionId)
			{
				return sessionParameters.GetBackgroundEventNumber();
			}
			return 0;
		}

		private void SetEventNumber(Sample session, AppConfig sessionParameters, ulong eventNumber)
		{
			if (session.Time() == sessionParameters.GetSessionId())
			{
				sessionParameters.SetEventNumber(eventNumber);
				return;
			}
			if (session.Time() == this.backgroundSessionId)
			{
				sessionParameters.SetBackgroundEventNumber(eventNumber);
			}
		}

		/// <summary>
		/// Pings the remote client and returns the task that saves the repository.
		/// </summary>
		public Task Flush()
		{
			this.requestController.Ping();
			return this.sessionRepository.Save();
		}
	}
}
