/*
 * Caches the image subsets of the current network listing and of the offline items, built lazily
 * with LINQ from NetCollection and App.ovm. Setters and FlushOfflineList let callers replace or
 * drop a cache so the next get rebuilds it.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Yandex.Disk.WP.Models.Files;

#endregion

namespace Yandex.Disk.Elements
{
    public static class SharedData
    {
        private static List<NetFile> _netListOfImages;
        private static List<NetFile> _offlineListOfImages;

        public static List<NetFile> NetListOfImages
        {
            get
            {
                // Before any folder list is loaded there are no images.
                if (NetCollection.Files == null)
                    return new List<NetFile>();

                // The cached list is reused only when the source listing is non-empty; an empty
                // listing is filtered again on every get, giving an empty list.
                if (NetCollection.ListOfFiles != null && _netListOfImages != null && NetCollection.ListOfFiles.Count > 0)
                    return _netListOfImages;

                _netListOfImages = NetCollection.ListOfFiles.Where(x => x.IsImage).ToList();
                return _netListOfImages;
            }
            set
            {
                _netListOfImages = value;
            }
        }

        public static List<NetFile> OfflineListOfImages
        {
            get
            {
                // Without App.ovm a fresh empty list replaces the cache on every get.
                if (App.ovm == null)
                {
                    _offlineListOfImages = new List<NetFile>();
                }
                else
                if (App.ovm.Items != null && _offlineListOfImages == null)
                {
                    // Images without an offline path are left out, as they have no local file.
                    _offlineListOfImages = App.ovm.Items.Where(x => x.IsImage && !string.IsNullOrEmpty(x.OfflineFullPath)).ToList();
                }

                return _offlineListOfImages;
            }
            set
            {
                _offlineListOfImages = value;
            }
        }

        public static void FlushOfflineList()
        {
            _offlineListOfImages = null;
        }

    }
}
