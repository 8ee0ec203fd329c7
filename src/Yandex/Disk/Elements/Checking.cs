using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.Elements
{
    /// <summary>
    /// Counts of the items checked in the file list that the list's commands look at: checked
    /// folders, and checked items that are offline already.
    /// </summary>
    public static class Checking
    {
        public static int CountOfCheckedAlreadyOffline { get; set; }
        public static int CountOfCheckedFolders { get; set; }

        /// <summary>
        /// An item of the file list is unchecked.
        /// </summary>
        public static void UnCheckNetL(NetFile item)
        {
            if (item.IsDirectory && CountOfCheckedFolders > 0)
                CountOfCheckedFolders--;
            if (item.IsOffline && CountOfCheckedAlreadyOffline > 0)
                CountOfCheckedAlreadyOffline--;
        }

        public static void FreeCountOfChecked()
        {
            FreeCountOfCheckedNet();
        }

        /// <summary>
        /// Nothing in the file list is checked any more.
        /// </summary>
        public static void FreeCountOfCheckedNet()
        {
            CountOfCheckedAlreadyOffline = 0;
            CountOfCheckedFolders = 0;
        }
    }
}
