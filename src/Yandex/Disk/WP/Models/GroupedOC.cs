/*
 * Holds one group of NetFile items as an observable collection, and takes the group key from the
 * first item. Create passes a flat list to CollectionHelpers to build the groups. The data
 * contract attribute lets a group be serialized as a collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.WP.Models
{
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

        public static ObservableCollection<GroupedOC> Create(ObservableCollection<NetFile> items)
        {
            return CollectionHelpers.CreateGroupedOC(items);
        }

        public string Key
        {
            get
            {
                if (HasItems)
                {
                    // Only the item at index 0 gives the key, so reordering the group can change
                    // Key. An empty group returns an empty string.
                    return this[0].Key;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool HasItems
        {
            get
            {
                if (Count == 0)
                    return false;
                else
                    return true;
            }
        }
    }
}
