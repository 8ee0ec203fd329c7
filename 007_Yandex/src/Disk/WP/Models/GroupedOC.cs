namespace Disk.WP.Models
{
    using Disk.WP.Models.Files;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// List group for grouped views; it holds only NetFile items.
    /// </summary>
    [CollectionDataContract]
    public class GroupedOC : ObservableCollection<NetFile>
    {
        public GroupedOC()
        {
        }

        public GroupedOC(IEnumerable<NetFile> items)
            : base(items)
        {
        }

        public GroupedOC(ObservableCollection<NetFile> items)
            : base(items)
        {
        }

        public string Key
        {
            // A group's key comes from its first item, and an empty group gives an empty string.
            get { return HasItems ? this[0].Key : string.Empty; }
        }

        public bool HasItems
        {
            get { return (Count == 0) ? false : true; }
        }
    }
}
