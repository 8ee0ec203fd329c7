using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.Elements
{
    /// <summary>
    /// A folder's listing as the file list last showed it, kept with the app's settings
    /// ("ListCache15").
    /// </summary>
    [DataContract]
    public class CacheItem
    {
        public CacheItem(NetFile folder, ObservableCollection<GroupedOC> files, int count)
        {
            Folder = folder;
            Files = files;
            Count = count;
        }

        [DataMember]
        public NetFile Folder { get; set; }
        [DataMember]
        public ObservableCollection<GroupedOC> Files { get; set; }
        [DataMember]
        public int Count { get; set; }
    }
}
