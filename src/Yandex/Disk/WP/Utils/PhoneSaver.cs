using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP.Utils
{
    /// <summary>
    /// Saves downloaded files into the folder the user picked on the phone, else into the phone's
    /// libraries: pictures into the saved pictures, music into the music library.
    /// </summary>
    public static class PhoneSaver
    {
        private static StorageFolder _folder;

        /// <summary>
        /// Set while the phone's folder picker is open for the user.
        /// </summary>
        public static bool IsFolderPickerIsWorking { get; set; }

        /// <summary>
        /// The phone is back from the folder picker: later files are saved into the folder picked.
        /// </summary>
        public static void Current_ContractActivated(object sender, IActivatedEventArgs e)
        {
            var args = e as FolderPickerContinuationEventArgs;
            if (args != null && args.Folder != null)
            {
                _folder = args.Folder;
            }
            IsFolderPickerIsWorking = false;
        }

        /// <summary>
        /// What to do when the library already holds a file of that name.
        /// </summary>
        public static ExistsOperation ExistsOp { get; set; }

        /// <summary>
        /// Saves the file into the picked folder or its library. Without saveOrigin the local copy is moved there. A name
        /// the library holds already is replaced when asked to (or ExistsOp is Replace), kept beside
        /// when keepBoth (or ExistsOp is AllToSave), else skipped. False when not saved.
        /// </summary>
        public static async Task<bool> SaveItem(LocalFile item, bool saveOrigin, bool replaceExisting, bool keepBoth)
        {
            StorageFolder folder = _folder ?? (item.IsImage ? KnownFolders.SavedPictures : item.IsMusic ? KnownFolders.MusicLibrary : null);
            if (folder == null)
            {
                return false;
            }
            var option = NameCollisionOption.FailIfExists;
            if (await LocalStorage.ExistsFile(folder, item.Name))
            {
                if (replaceExisting || ExistsOp == ExistsOperation.Replace)
                    option = NameCollisionOption.ReplaceExisting;
                else if (keepBoth || ExistsOp == ExistsOperation.AllToSave)
                    option = NameCollisionOption.GenerateUniqueName;
                else
                    return false;
            }
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(item.FullPath);
                await file.CopyAsync(folder, item.Name, option);
                if (!saveOrigin)
                {
                    await LocalStorage.Delete(file);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
