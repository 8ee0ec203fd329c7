using System;
using System.Linq;

namespace Yandex.Disk.WP.Portable.Utils
{
    /// <summary>
    /// Kinds of files by their extension.
    /// </summary>
    public static class TypeHelpers
    {
        private static readonly string[] Images = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff" };
        private static readonly string[] Videos = { ".mp4", ".wmv", ".avi", ".mov", ".3gp", ".3g2", ".m4v", ".mpg", ".flv", ".asf", ".m2v" };
        private static readonly string[] Music = { ".mp3", ".wma", ".aac", ".wav", ".m4a", ".m4r", ".amr", ".mmf" };
        private static readonly string[] Texts = { ".txt", ".xml", ".rtf", ".htm", ".html", ".cpp", ".c", ".cs", ".pl", ".php", ".pas", ".h", ".hpp", ".py", ".java", ".sh" };
        private static readonly string[] Documents = { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx" };

        /// <summary>
        /// The extension of the name, lower-case with its dot: "a.JPG" gives ".jpg".
        /// </summary>
        public static string FileType(this string name)
        {
            return PathHelpers.GetExtension(name).ToLowerInvariant();
        }

        public static bool IsImage(this string name)
        {
            return Images.Contains(name.FileType());
        }

        public static bool IsVideo(this string name)
        {
            return Videos.Contains(name.FileType());
        }

        public static bool IsMusic(this string name)
        {
            return Music.Contains(name.FileType());
        }

        public static bool IsSpecialText(this string name)
        {
            return Texts.Contains(name.FileType());
        }

        /// <summary>
        /// Videos the server can stream.
        /// </summary>
        public static bool IsCanStreamVideo(this string name)
        {
            return name.IsVideo();
        }

        /// <summary>
        /// Whether the phone opens files of this extension (".jpg") by itself.
        /// </summary>
        public static bool CanOpenLocal(string extension)
        {
            return Images.Contains(extension) || Videos.Contains(extension) || Music.Contains(extension)
                || Texts.Contains(extension) || Documents.Contains(extension);
        }
    }

    public static class TimeHelpers
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unix seconds as the phone's local time.
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(this double timestamp)
        {
            return Epoch.AddSeconds(timestamp).ToLocalTime();
        }
    }
}
