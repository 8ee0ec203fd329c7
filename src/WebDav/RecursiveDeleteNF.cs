using System.Collections.Generic;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;

namespace WebDav
{
    /// <summary>
    /// Deletes a stack of items one at a time, each with its offline copy; the next delete starts
    /// when the last one is answered, so requests never overlap.
    /// </summary>
    public static class RecursiveDeleteNF
    {
        /// <summary>
        /// True when every item was deleted; the first failure stops the run.
        /// </summary>
        public static async Task<bool> StartDelete(Stack<NetFile> files)
        {
            while (files.Count > 0)
            {
                NetFile item = files.Pop();
                if (item.IsOffline)
                {
                    await OfflineStorage.Delete(await OfflineDB.GetItem(item.FullPath));
                }
                var deleted = new TaskCompletionSource<NetResult>();
                AlriRia.Delete(item, nr => deleted.TrySetResult(nr));
                if (!(await deleted.Task).Succeeded)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
