/*
 * Turns WebDAV PROPFIND results (a Root and its Responses) and lists of NetFile into the grouped
 * collections that lists bind to, and builds warning text for paths that are too long. GetNetFile
 * or GetNetFileD turns each Response into a NetFile. The CreateGroupedOC overloads put all items
 * in one GroupedOC. The CreateGroupedOCImages overloads put folders in a first group and split
 * files into further groups by Key. Both kinds return at least one group even with no items, so
 * index 0 always exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using WebDav;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Utils;

namespace Yandex.Disk.WP.Utils
{
    public static class CollectionHelpers
    {
        /// <summary>
        /// Items are ordered by Key, then by Name, and all go into a single group, which is empty
        /// when the input is empty.
        /// </summary>
        public static ObservableCollection<GroupedOC> CreateGroupedOC(
            ObservableCollection<NetFile> InitialContactsList)
        {
            var numbers = from con in InitialContactsList orderby con.Key, con.Name select con;

            var group = new GroupedOC();
            foreach (var number in numbers)
            {
                group.Add(number);
            }
            return new ObservableCollection<GroupedOC> { group };
        }

        /// <summary>
        /// Only directories are checked, awaiting OfflineDB for each in turn and returning true at
        /// the first one that has offline items; an empty list or one without folders gives false.
        /// </summary>
        public static async Task<bool> HasFoldersWithOffline(IEnumerable<NetFile> list)
        {
            foreach (var d in list.Where(e => e.IsDirectory))
            {
                if (await OfflineDB.IsHasItemsInFolder(d.FullPath)) return true;
            }
            return false;
        }


        /// <summary>
        /// Builds a new outer collection holding a new GroupedOC constructed from each source
        /// group, in the same order, so adding or removing groups in the result leaves the source's
        /// outer collection unchanged.
        /// </summary>
        public static ObservableCollection<GroupedOC> Copy(ObservableCollection<GroupedOC> array)
        {
            var res = new ObservableCollection<GroupedOC>();
            foreach (var groupedOC in array)
            {
                res.Add(new GroupedOC(groupedOC));
            }
            return res;
        }

        public static ObservableCollection<GroupedOC> CreateGroupedOC(Root r, NetFile Parent, bool doubleEncode = false)
        {
            var Files = new GroupedOC();
            // Entry 0 is skipped because it describes the requested item itself, as CreateFile
            // reads it; only the entries after it are listed, so a lone entry gives one empty
            // group.
            for (var i = 1; i < r.Responses.Count; i++)
            {
                // doubleEncode picks GetNetFileD, which unescapes the href one extra time before
                // decoding.
                var netFile = doubleEncode ? GetNetFileD(r.Responses[i], Parent, r.Responses[0].href) : GetNetFile(r.Responses[i], Parent, r.Responses[0].href);
                // Folders never open locally; files do when TypeHelpers accepts their lower-cased
                // extension.
                netFile.IsOpeningLocal = !netFile.IsDirectory && TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(netFile.Name, "/").ToLower());
                Files.Add(netFile);
            }
            return new ObservableCollection<GroupedOC>() { Files };
        }

        /// <summary>
        /// Uses the double decoding with no parent, so each item takes its Path from its own href.
        /// </summary>
        public static ObservableCollection<GroupedOC> CreateGroupedOCFromGroupPropfind(this Root r)
        {
            return CreateGroupedOC(r, null, true);
        }

        public static List<NetFile> CreateList(Root r, NetFile parent)
        {
            // A null response gives null, not an empty list, so callers must check for it.
            if (r == null) return null;
            var Files = new List<NetFile>();
            for (var i = 1; i < r.Responses.Count; i++)
            {
                var netFile = GetNetFile(r.Responses[i], parent, r.Responses[0].href);
                Files.Add(netFile);
            }
            return Files;
        }

        /// <summary>
        /// Reads only entry 0, the item the request was made for, while CreateList reads the
        /// entries after it.
        /// </summary>
        public static NetFile CreateFile(this Root r, NetFile parent)
        {
            if (r == null) return null;
            return GetNetFile(r.Responses[0], parent, r.Responses[0].href);
        }

        public static NetFile GetNetFile(Response response, NetFile parent, string srchref)
        {
            // The href is URL-decoded and its first five characters, the /disk prefix, are cut:
            // /disk/Photos/a.jpg becomes /Photos/a.jpg. A decoded href shorter than five
            // characters makes Remove throw.
            var realpath = System.Net.WebUtility.UrlDecode(response.href);
            var diskPath = realpath.Remove(0, 5);//cutting /disk
            // A non-empty displayname wins; otherwise the last path segment, a.jpg in the example,
            // becomes the name.
            var name = String.IsNullOrEmpty(response.propstat.prop.displayname) ? PathHelpers.GetName(diskPath, "/") : response.propstat.prop.displayname;
            var netFile = new NetFile(name, response.propstat.prop, parent);
            // Any status ending in OK, such as HTTP/1.1 200 OK, marks the item as present online.
            netFile.IsExistsOnline = response.propstat.status.EndsWith("OK");
            // Without a parent, Path comes from the href itself, /Photos in the example; with a
            // parent, Path is not set here.
            if (parent == null)
            {
                var path = PathHelpers.GetParentPath(diskPath, "/");
                netFile.Path = path;
            }
            return netFile;
        }

        static NetFile GetNetFileD(Response response, NetFile parent, string srchref)
        {
            // Unescapes first, then URL-decodes, so a twice-encoded %2520 becomes %20 and then a
            // space; the rest matches GetNetFile.
            var realpath = System.Net.WebUtility.UrlDecode(System.Uri.UnescapeDataString(response.href));
            var diskPath = realpath.Remove(0, 5);//cutting /disk
            var name = String.IsNullOrEmpty(response.propstat.prop.displayname) ? PathHelpers.GetName(diskPath, "/") : response.propstat.prop.displayname;
            var netFile = new NetFile(name, response.propstat.prop, parent);
            netFile.IsExistsOnline = response.propstat.status.EndsWith("OK");
            if (parent == null)
            {
                var path = PathHelpers.GetParentPath(diskPath, "/");
                netFile.Path = path;
            }
            return netFile;
        }

        public static ObservableCollection<GroupedOC> CreateGroupedOCImages(Root r, NetFile Parent)
        {
            var gso = new ObservableCollection<GroupedOC>();

            var foldersList = new List<NetFile>();

            int index = 0;

            var responses = r.Responses;

            var headerName = string.Empty;

            // i lives outside the loop so the file loop resumes at the first non-folder entry;
            // this needs the folders to come first in the responses.
            int i = 1;
            for (; i < responses.Count; i++)
            {
                var netFile = GetNetFile(responses[i], Parent, r.Responses[0].href);
                if (!netFile.IsDirectory) break;
                netFile.IsOpeningLocal = false;
                foldersList.Add(netFile);
            }
            // Group 0 always exists, holding the folders sorted by ordinal name or nothing, so
            // gso[index] is valid once files start.
            if (foldersList.Count > 0)
            {
                foldersList.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));
                gso.Add(new GroupedOC(foldersList));
            }
            else
            {
                gso.Add(new GroupedOC());
            }

            for (int j = i; j < responses.Count; j++)
            {
                var netFile = GetNetFile(responses[j], Parent, r.Responses[0].href);
                var dt = netFile.Key;
                netFile.IsOpeningLocal = TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(netFile.Name, "/").ToLower());
                // A new group starts only when Key changes and the current group is not empty, so
                // with no folders the first file fills the empty group 0. Folders A, B then files
                // keyed X, X, Y give [A, B], [X, X], [Y]. Keys X, Y, X give three file groups,
                // because files are not sorted here.
                if (dt != headerName)
                {
                    headerName = dt;
                    if (gso[index].Count() > 0)
                    {
                        gso.Add(new GroupedOC());
                        index++;
                    }
                }
                gso[index].Add(netFile);
            }

            return gso;
        }

        public static ObservableCollection<GroupedOC> CreateGroupedOCImages(IEnumerable<NetFile> list)
        {
            var gso = new ObservableCollection<GroupedOC>();

            // Folders are picked from anywhere in the list, unlike the Root overload, which needs
            // them first.
            var foldersList = list.Where(e => e.IsDirectory).ToList();
            if (foldersList.Count > 0)
            {
                foldersList.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));
                gso.Add(new GroupedOC(foldersList));
            }
            else gso.Add(new GroupedOC());

            int index = 0;


            var headerName = string.Empty;

            // Files are sorted by ExifTime, then split into groups on each change of Key, as in
            // the Root overload. An item flagged neither IsDirectory nor IsFile lands in no group.
            foreach (var netFile in list.Where(e => e.IsFile).OrderBy(e => e.ExifTime))
            {
                var dt = netFile.Key;
                if (dt != headerName)
                {
                    headerName = dt;
                    if (gso[index].Count() > 0)
                    {
                        gso.Add(new GroupedOC());
                        index++;
                    }
                }
                gso[index].Add(netFile);
            }

            return gso;
        }

        /// <summary>
        /// Gives String.Empty when there is nothing to report. Otherwise it gives the
        /// Lang.TooLongPathInfo text, then each full path with a blank line before it.
        /// </summary>
        public static string GetLongNamesMessage(IEnumerable<NetFile> withLongPath)
        {
            if (withLongPath.Count() > 0)
            {
                var message = new StringBuilder(Lang.TooLongPathInfo);
                message.AppendLine();
                foreach (var file in withLongPath)
                {
                    message.AppendLine();
                    message.AppendLine(file.FullPath);
                }
                return message.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// Wraps the one item in an array to reuse the list form.
        /// </summary>
        public static string GetLongNameMessage(NetFile item)
        {
            return GetLongNamesMessage(new[] {item});
        }

        /// <summary>
        /// Same layout, but each line shows the destination folder's path combined with the file
        /// name instead of the server path.
        /// </summary>
        public static string GetLongNamesMessage(List<NetFile> withLongPath, StorageFolder destFolder)
        {
            if (withLongPath.Count > 0)
            {
                var message = new StringBuilder(Lang.TooLongPathInfo);
                message.AppendLine();
                foreach (var file in withLongPath)
                {
                    message.AppendLine();
                    message.AppendLine(Path.Combine(destFolder.Path, file.Name));
                }
                return message.ToString();
            }
            return String.Empty;
        }
    }
}
