/*
 * Keeps the offline-file catalogue in a SQLite database, with one row per stored cloud item keyed
 * by its FullPath. Most methods go through the shared async connection _dbAsync: lookups by
 * FullPath, inserts, whole-row updates, raw SQL that touches single columns, and deletes. Reset
 * clears that connection, so it must be set up again before any of these methods runs. Root lookup
 * loads the rows with a non-zero FolderIndex and picks the first one whose path is a prefix of the
 * item's path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Windows.Storage;

using System.Diagnostics;

using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using System.Security.Cryptography;

using SQLite;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable;
using Yandex.Disk.WP.Portable.Types;


namespace Yandex.Disk.WP.Models
{
  public static partial class OfflineDB
  {
    /// <summary>
    /// The database file is offline.sqlite in the app's local folder; the field is mutable, so code
    /// that reads it later sees any reassignment.
    /// </summary>
    public static string DB_PATH = Path.Combine(ApplicationData.Current.LocalFolder.Path, "offline.sqlite");


	//**********************************************************
	// Public methods
	//**********************************************************

    public static async Task<bool> IsOffline(string fullPath)
    {
      // A row exists only when its FullPath matches exactly, so a descendant path does not count
      // as offline.
      var file = await _dbAsync.Table<NetFile>()
        .Where(e => e.FullPath == fullPath)
        .FirstOrDefaultAsync();

      return file != null;
    }

    //------------------------------------------
    // Update/Add/Delete

    //----------

    public static async Task<int> AddOrUpdate(NetFile item)
    {
      // The lookup is by FullPath, not by the primary key, so it decides between insert and update
      // by path alone.
      var file = await _dbAsync.Table<NetFile>()
          .Where(e => e.FullPath == item.FullPath)
          .FirstOrDefaultAsync();

      if (file == null)
      {
        return await _dbAsync.InsertAsync(item);
      }

      // The stored row takes all of the item's values, its local paths among them.
      return await _dbAsync.UpdateAsync(item);
    }

    //----------

    public static Task<int> Add(IEnumerable<NetFile> list)
    {
      return _dbAsync.InsertAllAsync(list);
    }

    public static async Task<int> Update(NetFile item)
    {
      return await _dbAsync.UpdateAsync(item);
    }

    /// <summary>
    /// Only these two columns change, matched by FullPath; the rest of the row keeps its stored
    /// values.
    /// </summary>
    public static async Task UpdateCheckTimeAndPubUrl(NetFile item)
    {
      await _dbAsync.ExecuteAsync(
        "UPDATE Files SET LastCheckTime = ?, PublicUrl = ? WHERE FullPath = ?",
          item.LastCheckTime,
          item.PublicUrl,
          item.FullPath
        );
    }

    public static async Task UpdateThumbPath(string fullpath, string thumbpath)
    {
      await _dbAsync.ExecuteAsync(
          "UPDATE Files SET ThumbPath = ? WHERE FullPath = ?",
          thumbpath,
          fullpath
        );
    }

    public static async Task<string> UpdatePathForMove(NetFile item, string toFolderFullPath)
    {
      // Moves the row into the target folder and returns the item's new local path.
      return await MoveItem(item, toFolderFullPath);
    }



    public static async Task<string> UpdateName(NetFile item, string newName)
    {
      // Renames the row and returns the item's new local path.
      return await RenameItem(item, newName);
    }

    public static async Task UpdateAccessInfo(NetFile item)
    {
        // The item is changed in place, so the caller's object carries the new local time even
        // before MoveItemAsync finishes.
        item.LastCheckTime = DateTime.Now;
        await MoveItemAsync(item);
    }

    public static async Task UpdateFolderToNotRoot(NetFile item)
    {
      // Only the IsRoot flag is cleared; the row's other columns stay as they are.
      await _dbAsync.ExecuteAsync(
        "UPDATE Files SET IsRoot = 0 WHERE FullPath = ?",
            item.FullPath
        );
    }

	//**********************************************************

    /// <summary>
    /// True only when a row exists for the path and its status is Deleting.
    /// </summary>
    public static async Task<bool> IsDeleting(string fullPath)
    {
      var item = await _dbAsync.Table<NetFile>()
        .Where(e => e.FullPath == fullPath && e.Status == OfflineStatus.Deleting)
        .FirstOrDefaultAsync();

      return item != null;
    }

    public static Task UpdateStatus(NetFile item)
    {
      // Writes the status the item already holds, through the two-argument overload.
      return UpdateStatus(item, item.Status);
    }

    //**********************************************************

    public static async Task UpdatePubUrl(NetFile item)
    {
      await _dbAsync.ExecuteAsync("UPDATE Files SET PublicUrl = ? WHERE FullPath = ?", item.PublicUrl, item.FullPath);
    }

	//**********************************************************

	public static Task<int> Delete(NetFile item)
	{
		// sqlite-net deletes by the item's primary key, so descendants of a folder stay;
		// Delete(string) removes those as well.
		return _dbAsync.DeleteAsync(item);
	}

    public static async Task<int> Delete(string fullPath)
    {
      // For fullPath "/disk/a", this removes "/disk/a", and the next statement removes
      // "/disk/a/b.txt" but not "/disk/ab", because the prefix it matches is "/disk/a/".
      var nres1 = await _dbAsync.ExecuteAsync("DELETE FROM NetFile WHERE FullPath = ?", fullPath);
      // Removes descendants by the "/" prefix, matched exactly as text: '%' and '_' in the path
      // are no wildcards. The result is the total rows removed by both statements.
      var nres2 = await _dbAsync.ExecuteAsync("DELETE FROM NetFile WHERE instr(FullPath, ?) = 1", fullPath + "/");
      return nres1 + nres2;
    }

    public static void Reset()
    {
      // Every method here uses _dbAsync without a null check, so calls made after Reset throw
      // until the connection is assigned again.
      _dbAsync = null;
      _db = null;
    }

    public static async Task Delete()
    {
      try
      {
        // Empties the whole table; any failure is swallowed, so callers cannot tell whether rows
        // were removed.
        await _dbAsync.ExecuteAsync("DELETE FROM NetFile");
      }
      catch (Exception)
      {
      }
    }

    //----------

    public static async Task<ObservableCollection<NetFile>> LoadAll()
    {
      // Newest LastUpdateTime comes first.
      var l = await _dbAsync.Table<NetFile>().OrderByDescending(e => e.LastUpdateTime).ToListAsync();
      return new ObservableCollection<NetFile>(l);
    }

    public static async Task<ObservableCollection<NetFile>> LoadUserFiles()
    {
      var l = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.UserFile || e.Status == OfflineStatus.Synced).ToListAsync();
      return new ObservableCollection<NetFile>(l);
    }

    public static async Task<ObservableCollection<NetFile>> LoadUserFiles(int count)
    {
      // Unlike the overload above, only Synced rows count, and with no ordering, which rows fill
      // the count is up to SQLite; a count of 0 gives an empty collection.
      var l = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Synced).Take(count).ToListAsync();
      return new ObservableCollection<NetFile>(l);
    }

    public static async Task<IEnumerable<NetFile>> LoadUploadingFiles()
    {
      var l = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Synced && e.IsDirectory).ToListAsync();
      // The StatusMessage filter runs in memory on the loaded list, and the returned sequence is
      // evaluated lazily.
      return l.Where(e => !string.IsNullOrEmpty(e.StatusMessage));
    }

	//**********************************************************

    public static async Task<NetFile> GetRootForItem(NetFile item)
    {
      // Rows with a non-zero FolderIndex are treated as root candidates.
      var roots = await _dbAsync.Table<NetFile>()
        .Where(e => e.FolderIndex != 0)
        .ToListAsync();

      return GetRootForItem(item, roots);
    }

    public static NetFile GetRootForItem(NetFile item, List<NetFile> roots)
    {
      foreach (var root in roots)
      {
        // The first candidate in list order whose FullPath begins the item's path wins, so the
        // order of roots decides between nested matches.
        if (item.FullPath.StartsWith(root.FullPath))
        {
          return root;
        }
      }

      // When nothing matches, a debug line is written and null is returned, which callers must
      // handle.
      Debug.WriteLine("----------\nNot found root for "+ item.FullPath +"\n----------");

      return null;
    }
  }
}
