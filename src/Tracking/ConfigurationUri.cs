/*
 * Declares two asynchronous contracts over Recording.Sample: a store that gets and saves a single
 * sample, and a repository that adds samples, finds one by ulong id, lists them, clears them and
 * saves them.
 */
using System.Collections.Generic;

namespace Tracking
{
    internal interface IItemStore
    {
        System.Threading.Tasks.Task<Recording.Sample> GetItem();

        System.Threading.Tasks.Task SaveItem(Recording.Sample profile);
    }

    internal interface IItemRepository
    {
        System.Threading.Tasks.Task AddItem(Recording.Sample reportEvent);

        System.Threading.Tasks.Task<Recording.Sample> FindItem(ulong id);

        System.Threading.Tasks.Task<System.Collections.Generic.IList<Recording.Sample>> ListItems();

        System.Threading.Tasks.Task Clear();

        System.Threading.Tasks.Task Save();
    }
}
