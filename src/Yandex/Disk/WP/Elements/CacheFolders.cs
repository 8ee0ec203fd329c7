/*
 * Holds the local thumbnail cache folder name as a static string.
 */
namespace Yandex.Disk.WP.Elements
{
    public class CacheFolders
    {
        public CacheFolders()
        {
        }

        public static string LocalThumbs = "LThumbs";
    }
}
