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
    public static string DB_PATH = Path.Combine(ApplicationData.Current.LocalFolder.Path, "offline.sqlite");


	//**********************************************************
	// Public methods
	//**********************************************************

    public static async Task<bool> IsOffline(string fullPath)
    {
      var file = await _dbAsync.Table<NetFile>()
        .Where(e => e.FullPath == fullPath)
        .FirstOrDefaultAsync();

      return file != null;
    }

    //------------------------------------------
    // Update/Add/Delete

	public static Task<int> Add(NetFile item)
	{
		return _dbAsync.InsertAsync(item);
	}

    //----------

    public static async Task<int> AddOrUpdate(NetFile item)
    {
      var file = await _dbAsync.Table<NetFile>()
          .Where(e => e.FullPath == item.FullPath)
          .FirstOrDefaultAsync();

      if (file == null)
      {
        return await _dbAsync.InsertAsync(item);
      }

      await UpdateStatus(file, item.Status);
      return 1;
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
      var oldFilePath = item.FullPath;
      var newFilePath = oldFilePath.RemoveHostAddress();

      Debug.WriteLine("UpdatePathForMove("+ item.Name +") `" + oldFilePath + "` -> `" + newFilePath + "`");

      // The move only happens when the path, with the host address removed, differs from
      // ParentFolder. When the two are equal, nothing is written and the host-stripped path is
      // returned instead.
      if (newFilePath != item.ParentFolder)
      {
        // The new path is the normalized target folder, then '/', then the item name. For example,
        // "/docs" and "a.txt" give "/docs/a.txt". ParentFolder stores toFolderFullPath as passed,
        // without normalizing it.
        newFilePath = toFolderFullPath.NormalizePath() + Path.AltDirectorySeparatorChar + item.Name;

        Debug.WriteLine("UpdatePathForMove() Changed path:\n  from `" + item.FullPath + "`\n    to `" + newFilePath + "`");

        // The row is matched by its old FullPath, so this must run before item.FullPath changes.
        // The item object in memory is not changed.
        await _dbAsync.ExecuteAsync(
            "UPDATE Files SET FullPath = ?, ParentFolder = ? WHERE FullPath = ?",
            newFilePath,
            toFolderFullPath,
            item.FullPath
          );

        // Only Synced items have a local copy to move. The copy is looked up in
        // LocalInfo.StorageItems by its normalized LocalPath, and item.LocalPath is left as it
        // was.
        if (item.Status == OfflineStatus.Synced)
        {
          var oldFile = LocalInfo.StorageItems.FirstOrDefault(e => e.Path == item.LocalPath.NormalizePath());

          if (oldFile != null)
          {
            await oldFile.MoveAsync<StorageFile>(newFilePath.NormalizePath());
          }
          else
          {
            Debug.WriteLine("UpdatePathForMove() Not found `" + item.LocalPath + "` in local cache");
          }
        }

      }

      return newFilePath;
    }



    public static async Task<string> UpdateName(NetFile item, string newName)
    {
      var oldFilePath = item.FullPath;
      var newFilePath = oldFilePath.RemoveHostAddress();

      Debug.WriteLine("UpdateName() `" + oldFilePath + "` -> `" + newFilePath + "`");

      // This uses the same guard as UpdatePathForMove. The new path keeps ParentFolder and swaps
      // in newName.
      if (newFilePath != item.ParentFolder)
      {
        newFilePath = item.ParentFolder + Path.AltDirectorySeparatorChar + newName;

        Debug.WriteLine("UpdateName(). Changed path:\n  from " + item.FullPath + "\n    to " + newFilePath);

        // Renaming clears the public-link and sharing fields and the item type both on the object
        // and in the row, so stale link data is not shown for the new path.
        item.LastCheckTime = DateTime.Now;
        item.PublicUrl = null;
        item.PublicKey = null;
        item.ShowPublicLink = false;
        item.AccessType = "none";
        item.OwnerName = null;
        item.Share = null;
        item.ItemType = FileItemType.Blank;
        item.ItemTypeValue = 0;

        // The values are taken from item after the resets above. FullPath is set last, and the row
        // is matched by the path from before the rename.
        await _dbAsync.ExecuteAsync(
            "UPDATE Files SET LastCheckTime = ?, PublicUrl = ?, PublicKey = ?, ShowPublicLink = ?,"+
            " AccessType = ?, OwnerName = ?, Share = ?, ItemType = ?, ItemTypeValue = ?, FullPath = ? WHERE FullPath = ?",
          item.LastCheckTime,
          item.PublicUrl,
          item.PublicKey,
          item.ShowPublicLink,
          item.AccessType,
          item.OwnerName,
          item.Share,
          (int)item.ItemType,
          item.ItemTypeValue,
          newFilePath,
          oldFilePath
        );


        if (item.Status == OfflineStatus.Synced)
        {
          var oldFile = LocalInfo.StorageItems.FirstOrDefault(e => e.Path == item.LocalPath.NormalizePath());

          if (oldFile != null)
          {
            await oldFile.RenameAsync(newName);
          }
          else
          {
            Debug.WriteLine("UpdateName() Not found `" + item.LocalPath + "` in local cache");
          }
        }

      }

      return newFilePath;
    }

    public static async Task UpdateAccessInfo(NetFile item)
    {
        await _dbAsync.ExecuteAsync(
            "UPDATE Files SET LastCheckTime = ?, PublicUrl = ?, PublicKey = ?, ShowPublicLink = ?, AccessType = ?, OwnerName = ?, Share = ? WHERE FullPath = ?",
          item.LastCheckTime,
          item.PublicUrl,
          item.PublicKey,
          item.ShowPublicLink,
          item.AccessType,
          item.OwnerName,
          item.Share,
          item.FullPath
        );
    }

    /// <summary>
    /// This sets IsRoot to 1, which is the opposite of what the method name says.
    /// </summary>
    public static async Task UpdateFolderToNotRoot(NetFile item)
    {
      await _dbAsync.ExecuteAsync(
        "UPDATE Files SET IsRoot = 1 WHERE FullPath = ?",
            item.FullPath
        );
    }

	//**********************************************************

    public static async Task UpdateStatus(NetFile item, OfflineStatus status)
    {
      Debug.WriteLine("UpdateStatus {0} -> `{1}`, `{2}`", item.FullPath, status, item.LocalPath);

      await _dbAsync.ExecuteAsync(
        "UPDATE Files SET Status = ?, LocalPath = ? WHERE FullPath = ?",
        status,
        item.LocalPath,
        item.FullPath
      );
    }

    /// <summary>
    /// True only when a row exists for the path and its status is DeletedLocal or
    /// DeletedLocalSynced.
    /// </summary>
    public static async Task<bool> IsDeleting(string fullPath)
    {
      var item = await _dbAsync.Table<NetFile>()
        .Where(e => e.FullPath == fullPath && (e.Status == OfflineStatus.DeletedLocal || e.Status == OfflineStatus.DeletedLocalSynced))
        .FirstOrDefaultAsync();

      return item != null;
    }

    public static Task UpdateStatus(NetFile item)
    {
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
		return _dbAsync.DeleteAsync(item);
	}

    /// <summary>
    /// Deletes the row at fullPath and every row beneath it. Zero is returned when nothing matches.
    /// </summary>
    public static async Task<int> Delete(string fullPath)
    {
      var nres1 = await _dbAsync.ExecuteAsync("DELETE FROM Files WHERE FullPath = ?", fullPath);
      // Removes descendants by the "/" prefix. The LIKE pattern also treats '%' and '_' inside
      // fullPath as wildcards, so a path holding them can match other rows. The result is the
      // total rows removed by both statements.
      var nres2 = await _dbAsync.ExecuteAsync("DELETE FROM Files WHERE FullPath like ?", fullPath + "/%");
      return nres1 + nres2;
    }

    /// <summary>
    /// Drops both connections without closing them. Calls that follow use whatever _dbAsync is set
    /// to next.
    /// </summary>
    public static void Reset()
    {
      _dbAsync = null;
      _db = null;
    }

    public static async Task Delete()
    {
      // Errors are swallowed, so a failed clear is silent.
      try
      {
        await _dbAsync.ExecuteAsync("DELETE FROM Files");
      }
      catch (Exception)
      {
      }
    }

    //----------

    public static async Task<ObservableCollection<NetFile>> LoadAll()
    {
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
      // There is no ORDER BY here, so which count rows are returned is not fixed.
      var l = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Synced).Take(count).ToListAsync();
      return new ObservableCollection<NetFile>(l);
    }

    /// <summary>
    /// Returns only Synced directories with a non-empty StatusMessage. This filter runs in memory
    /// after the query.
    /// </summary>
    public static async Task<IEnumerable<NetFile>> LoadUploadingFiles()
    {
      var l = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Synced && e.IsDirectory).ToListAsync();
      return l.Where(e => !string.IsNullOrEmpty(e.StatusMessage));
    }

	//**********************************************************

    public static async Task<NetFile> GetRootForItem(NetFile item)
    {
      var roots = await _dbAsync.Table<NetFile>()
        .Where(e => e.IsRoot == true)
        .ToListAsync();

      return GetRootForItem(item, roots);
    }

    public static NetFile GetRootForItem(NetFile item, List<NetFile> roots)
    {
      foreach (var root in roots)
      {
        if (item.FullPath.StartsWith(root.FullPath))
        {
          return root;
        }
      }

      Debug.WriteLine("----------\nNot found root for "+ item.FullPath +"\n----------");

      return null;
    }
  }
}
