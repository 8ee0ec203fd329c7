/*
 * Static helpers that link disk items (NetFile) with phone storage: they look up cached copies,
 * validate new names for local and disk targets, copy files into phone libraries, launch files and
 * open viewer pages. The validation and copy helpers return false on failure, and several also
 * show a message through Progress, some of them queued on the dispatcher. The navigation helpers
 * put the item into PhoneApplicationService.Current.State under a fixed key before they navigate,
 * and the target page reads it back from there. TryGetFromCache also creates the cache folder when
 * it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Portable.Utils;
using WebDav;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Windows.System;
using Yandex.Disk.Elements;
using Windows.Storage;
using Lang = Yandex.Disk.WP.Portable.Lang.Lang;

namespace Yandex.Disk.Utils
{
    public static class FileHelpers
    {
        /// <summary>
        /// Holds the same array reference as LocalStorage.HiddenFiles, so a change to an element
        /// through either field is seen through both.
        /// </summary>
        public static string[] HiddenFiles = LocalStorage.HiddenFiles;

        public static string[] HiddenFolders = LocalStorage.HiddenFolders;


        /// <summary>
        /// Uses only item.Name and pairs it with the fixed screenshots path; nothing is awaited, so
        /// the task completes at once.
        /// </summary>
        public static async Task<LocalFile> GetLocalFile(StorageFile item)
        {
            return new LocalFile(false, @"C:\Data\Users\Public\Pictures\Screenshots\", item.Name);
        }

        /// <summary>
        /// Files always get DelFileConfirm; isRootPhotoCamera matters only for directories, where
        /// it picks DelPhotoFolderConfirm over DelFolderConfirm.
        /// </summary>
        public static CustomMessageBox GetDelConfirmMB(bool isDirectory, bool isRootPhotoCamera = false)
        {
            string msg = Lang.DelFileConfirm;
            if (isDirectory)
                msg = (isRootPhotoCamera) ? Lang.DelPhotoFolderConfirm : Lang.DelFolderConfirm;
            return Info.MessageBoxYesNo(msg);
        }

        public static async Task<LocalFile> TryGetFromCache(NetFile item)
        {

            // An offline copy wins over the cache, so the cache is checked only when the item is
            // not offline or OfflinePath is empty.
            if (item.IsOffline && !String.IsNullOrEmpty(item.OfflinePath))
                return new LocalFile(false, item.ExtOfflinePath, item.NameLocal);

            // The cache mirrors the remote tree: temp folder, then NetCache, then the corrected
            // remote path, so each remote folder gets its own local directory.
            string[] pathParts = {Temp.Folder.Path, TempFolders.NetCache, PathHelpers.Correct(item.Path)};
            string dir = Path.Combine(pathParts);
            LocalFile lf = null;
            if (await LocalStorage.ExistsFolder(dir))
            {
                string name = PathHelpers.Correct(item.Name);
                string fullPath = PathHelpers.SimpleCombine(dir, name, "\\");
                // The file counts as cached only if its size equals item.Size, so a partial or
                // different file is never returned.
                if (await LocalStorage.ExistsFileWithSize(fullPath, item.Size))
                {
                    lf = new LocalFile(false, dir, name);
                }
            }
            else
                await LocalStorage.CreateFolder(dir);

            return lf;
        }

        /// <summary>
        /// Returns true only for a non-blank name with none of PathHelpers.IncorrectChars and
        /// nothing already at fullPath; the name check runs first, so a bad name reports ErrName
        /// even when fullPath exists.
        /// </summary>
        public static async Task<bool> FileNotExistsAndCorrectLocal(string nName, string fullPath, bool isDir)
        {
            char[] bannedChars = PathHelpers.IncorrectChars;
            if (String.IsNullOrWhiteSpace(nName) || nName.IndexOfAny(bannedChars) != -1)
            {
                Progress.SetOpResultText(Lang.ErrName);
                return false;
            }
            if (await LocalStorage.Exists(fullPath,isDir))
            {
                Progress.SetOpResultText(isDir ? Lang.FolderExists : Lang.FileExists);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Duplicates are checked against the given collection, not storage. string.Equals is
        /// ordinal and case-sensitive, so "a.txt" and "A.txt" count as different names.
        /// </summary>
        public static bool FileNotExistsAndCorrectDisk(string nName, bool isDirectory, IEnumerable<NetFile> checkCollection)
        {
            if (string.IsNullOrWhiteSpace(nName) || nName.Any(e => e == '/')) // do not allow 'WordFile.doc/ExcelName.xsl'
            {
                Progress.SetOpResultText(Lang.ErrName);
                return false;
            }

            if (checkCollection.Any(file => file.Name.Equals(nName)))
            {
                Progress.SetOpResultText(isDirectory ? Lang.FolderExists : Lang.FileExists);
                return false;
            }
            return true;
        }

        public static string CropPath(string s)
        {
            var orientation = ((PhoneApplicationFrame)Application.Current.RootVisual).Orientation;
            // Both landscape orientations count as landscape; every other orientation passes
            // false.
            bool isLandscape = orientation == PageOrientation.LandscapeLeft || orientation == PageOrientation.LandscapeRight;
            return PathHelpers.CropPath(s, isLandscape);
        }

        /// <summary>
        /// With saveOrigin false, the file is copied and then deleted, so it moves. Any exception
        /// gives false, including one from the delete after a successful copy, which leaves the
        /// copy in folder.
        /// </summary>
        public static async Task<bool> SaveItemToPhone(string fullPath, StorageFolder folder, NameCollisionOption option, bool saveOrigin)
        {
            bool isOk;
            try
            {

                StorageFile orig = await StorageFile.GetFileFromPathAsync(fullPath);
                if (saveOrigin)
                {
                    await orig.CopyAsync(folder, orig.Name, option);
                }
                else
                {
                    await orig.CopyAsync(folder, orig.Name, option);
                    await LocalStorage.Delete(orig);
                }
                isOk = true;
            }
            catch (Exception)
            {
                isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// Keeps the source file name and replaces any file of that name in the music library;
        /// failures return false and show no message.
        /// </summary>
        public static async Task<bool> SaveMusicToPhone(string fullPath)
        {
                bool isOk;
            try
            {
                StorageFile orig = await StorageFile.GetFileFromPathAsync(fullPath);
                await orig.CopyAsync(KnownFolders.MusicLibrary, orig.Name, NameCollisionOption.ReplaceExisting);
                    isOk = true;
                }
            catch (Exception)
                {
                isOk = false;
                }
            return isOk;
            }
        public static bool CheckSpace(long size)
        {
            // The check is strict, so equal amounts pass: with FreeSpace 100 and size 100 it
            // returns true.
            if (LocalStorage.FreeSpace < size)
            {
                Deployment.Current.Dispatcher.BeginInvoke(
                    () =>
                        Progress.QuickInformBack(Lang.ErrLocalFreeSpace));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike SaveMusicToPhone, this saves under the given name and tells the user when it
        /// fails.
        /// </summary>
        public static async Task<bool> SaveImageToPhone(string saveFromPath, string name)
        {
            bool isOk;
            try
            {                
                StorageFile orig = await StorageFile.GetFileFromPathAsync(saveFromPath);
                await orig.CopyAsync(KnownFolders.SavedPictures, name, NameCollisionOption.ReplaceExisting);
                isOk = true;
            }
            catch
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => Progress.QuickInformBack(Lang.ErrImageGallerySave));
                isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// async void, so callers cannot await it or see the result. A false from LaunchFileAsync
        /// and an exception both end in the ErrOpen message.
        /// </summary>
        public static async void Launch(string fullPath)
        {
            bool isOk;
            try
            {
                StorageFile orig = await StorageFile.GetFileFromPathAsync(fullPath);
                isOk = await Launcher.LaunchFileAsync(orig);            
            }
            catch
            {
                isOk = false;
            }
            if (!isOk)
                Progress.QuickInformBack(Lang.ErrOpen);
        }

        public static void StartStreaming(NetFile item)
        {
            // While AlriRia.IsFree is false, only ErrWait2 is shown and nothing navigates.
            if (!AlriRia.IsFree)
            {
                Progress.QuickInform(Lang.ErrWait2);
                return;
            }
            // VideoStreamPage reads the item back under this key, so the key must match the page.
            PhoneApplicationService.Current.State["videoStreamFile"] = item;
            ((App)Application.Current).RootFrame.Navigate(new Uri("/Views/VideoStreamPage.xaml", UriKind.Relative));
            Progress.SetOpResultText(string.Empty);
        }

        public static void OpenPreview(NetFile item)
        {
            try
            {
                var curPage = ((App)(Application.Current)).RootFrame.Content as PhoneApplicationPage;
                // Stops any pending navigation before starting the new one; an
                // InvalidOperationException is swallowed, so the preview just does not open.
                curPage.NavigationService.StopLoading();
                PhoneApplicationService.Current.State["ImgViewerNet"] = item;
                curPage.NavigationService.Navigate(GetUriFromDisk("/ImgViewer.xaml", item, false));
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Online items carry their path in dsk, offline items only add readonly=T when read-only,
        /// and a null item gives the bare page URI.
        /// </summary>
        public static Uri GetUriFromDisk(string page, NetFile item, bool offline)
        {
            var query = page;
            if (item != null)
            {
                if (!offline)
                {
                    // The path is escaped for the query: a FullPath of /a/b&c.jpg gives
                    // "/ImgViewer.xaml?dsk=%2Fa%2Fb%26c.jpg".
                    query += "?dsk=" + Uri.EscapeDataString(item.FullPath);
                }
                else
                {
                    if (item.IsReadOnly)
                        query += "?readonly=T";
                }

            }
            return new Uri(query, UriKind.Relative);
        }
    }
}
