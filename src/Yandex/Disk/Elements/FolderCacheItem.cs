using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.Elements
{
    /// <summary>
    /// A folder's subfolders as the move page last listed them, kept with the app's settings
    /// ("FoldersCache15").
    /// </summary>
    [DataContract]
    [KnownType(typeof(NetFile))]
    public class FolderCacheItem
    {
        public FolderCacheItem(NetFile folder, ObservableCollection<BaseFile> files)
        {
            Folder = folder;
            Files = files;
        }

        [DataMember]
        public NetFile Folder { get; set; }
        [DataMember]
        public ObservableCollection<BaseFile> Files { get; set; }
    }
}
