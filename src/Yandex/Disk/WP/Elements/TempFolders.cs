/*
 * Static strings naming the folders for network and local previews, network thumbnails, and local
 * and network caches.
 */
namespace Yandex.Disk.WP.Elements
{

    public class TempFolders
    {
        public static string NetPreview = "NPreview";
        public static string LocalPreview = "LPreview";
        public static string NetThumbs = "NThumbs";
        public static string LocalCache = "Lcache";
        public static string NetCache = "Ncache";
    }
}
