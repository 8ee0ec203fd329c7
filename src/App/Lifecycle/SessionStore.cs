/*
 * A repository of samples backed by key-value storage. ListItems reads storage once and then hands
 * out the same list object, so AddItem changes it in place and FindItem searches it by each
 * sample's time value. Clear deletes the stored entry and resets the cache to an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Configuration.Loading;
using JetBrains.Annotations;
using Strings;
using Tracking;
using Sample = Tracking.Recording.Sample;

namespace App.Lifecycle
{
    /// <summary>
    /// Keeps sessions in memory after the first load. Changes reach storage only when Save writes
    /// them back.
    /// </summary>
    internal class SessionStore : IItemRepository
    {
        private const string SessionsKey = "Yandex.Metrica.Sessions";
        private readonly IConfigStorage<List<Sample>> storage;
        [CanBeNull] private List<Sample> sessions;
        public SessionStore([NotNull] IConfigStorage<List<Sample>> storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(ErrorMessages.StringAt17());
            }
            this.storage = storage;
        }
        public async Task AddItem(Sample session)
        {
            IList<Sample> list = await ListItems();
            list.Add(session);
        }
        public async Task<Sample> FindItem(ulong sessionId)
        {
            IList<Sample> list = await ListItems();
            // Returns null when no sample's time equals the id, and if several match, the first in
            // list order wins.
            return list.FirstOrDefault((Sample c) => c.Time() == sessionId);
        }
        public async Task<IList<Sample>> ListItems()
        {
            if (sessions != null)
            {
                return sessions;
            }
            List<Sample> list = await storage.Get(ErrorMessages.StringAt55());
            // A missing stored entry becomes an empty list that is cached, and Clear also leaves a
            // list in place, so storage is read at most once per instance.
            sessions = list ?? new List<Sample>();
            return sessions;
        }
        public async Task Clear()
        {
            await storage.Remove(ErrorMessages.StringAt55());
            sessions = new List<Sample>();
        }
        public async Task Save()
        {
            // If nothing was ever loaded, there is nothing to write, and the stored entry is left
            // as it is.
            if (sessions != null)
            {
                await storage.Put(ErrorMessages.StringAt55(), sessions);
            }
        }
    }
}
