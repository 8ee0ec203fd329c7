using System;
using System.Linq;

namespace Yandex.Disk.WP.Portable.Utils
{
    /// <summary>
    /// Paths of the disk ("/a/b", separator "/") and of the phone ("\" on the phone; this machine's
    /// directory separator is taken for it too).
    /// </summary>
    public static class PathHelpers
    {
        /// <summary>
        /// The longest local path the phone allows.
        /// </summary>
        private const int MaxPathLength = 260;

        public static readonly char[] IncorrectChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        private static char[] Separators(string separator)
        {
            return separator == "\\" ? new[] { '\\', System.IO.Path.DirectorySeparatorChar } : separator.ToCharArray();
        }

        /// <summary>
        /// A name, or a relative path of names, safe on the phone: characters a file name cannot
        /// hold become "_" ("/" separates the names), and "/a/b" gives "a/b".
        /// </summary>
        public static string Correct(this string name)
        {
            return new string(name.TrimStart('/').Select(c => c != '/' && IncorrectChars.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// A folder path that a name can be appended to: it ends with "/".
        /// </summary>
        public static string CorrectPath(string path)
        {
            return path.EndsWith("/") ? path : path + "/";
        }

        /// <summary>
        /// A local folder path without a trailing separator.
        /// </summary>
        public static string CorrectPathL(string path)
        {
            var trimmed = path.TrimEnd(Separators("\\"));
            return trimmed.Length == 0 ? path : trimmed;
        }

        /// <summary>
        /// A disk path without a trailing "/", as FullPath is written.
        /// </summary>
        public static string CorrectPathR(string path)
        {
            var trimmed = path.TrimEnd('/');
            return trimmed.Length == 0 ? path : trimmed;
        }

        /// <summary>
        /// A path as it is shown: line breaks become spaces.
        /// </summary>
        public static string CorrectPathRead(string path)
        {
            return path.Replace('\n', ' ');
        }

        /// <summary>
        /// A path shortened from the left to fit the screen line.
        /// </summary>
        public static string CropPath(string path, bool isLandscape)
        {
            int max = isLandscape ? 60 : 30;
            return path.Length <= max ? path : "..." + path.Substring(path.Length - max + 3);
        }

        public static string SimpleCombine(string path, string name, string separator = "/")
        {
            return path.EndsWith(separator) ? path + name : path + separator + name;
        }

        public static string SimplePathCombine(string path1, string path2, string separator)
        {
            char[] separators = Separators(separator);
            return path1.TrimEnd(separators) + separator + path2.TrimStart(separators);
        }

        public static bool IsCorrectPathLength(this int length)
        {
            return length <= MaxPathLength;
        }

        /// <summary>
        /// A disk folder path as a local relative path: "/a/b" gives "a\b".
        /// </summary>
        public static string ConvertNetFolderPathToLocal(string path)
        {
            return path.Trim('/').Replace('/', System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The last part of a path: "/a/b" and "/a/b/" give "b".
        /// </summary>
        public static string GetName(string path, string separator = "/")
        {
            char[] separators = Separators(separator);
            var trimmed = path.TrimEnd(separators);
            return trimmed.Substring(trimmed.LastIndexOfAny(separators) + 1);
        }

        /// <summary>
        /// The path of the folder holding the item: "/a/b" gives "/a", "/a" gives "/", and a bare name
        /// gives "".
        /// </summary>
        public static string GetParentPath(string path, string separator = "/")
        {
            char[] separators = Separators(separator);
            var trimmed = path.TrimEnd(separators);
            int index = trimmed.LastIndexOfAny(separators);
            if (index < 0)
                return string.Empty;
            return index == 0 ? trimmed.Substring(0, 1) : trimmed.Substring(0, index);
        }

        /// <summary>
        /// The extension of the item's name with its dot, or "".
        /// </summary>
        public static string GetExtension(string path, string separator = "/")
        {
            var name = GetName(path, separator);
            int index = name.LastIndexOf('.');
            return index <= 0 ? string.Empty : name.Substring(index);
        }

        public static string GetNameWithoutExtention(this string name)
        {
            return name.Substring(0, name.Length - GetExtension(name).Length);
        }
    }
}
