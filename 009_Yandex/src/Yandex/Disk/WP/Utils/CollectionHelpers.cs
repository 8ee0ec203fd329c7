namespace Yandex.Disk.WP.Utils
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    
    using Models;
    using Models.Files;
    
    using Portable.Lang;
    using Portable.Utils;

    using WebDav;

    using Windows.Storage;

    #endregion

    public static class CollectionHelpers
    {
        public static ObservableCollection<GroupedOC> CreateGroupedOC(ObservableCollection<NetFile> InitialContactsList)
        {
            // Sorting by Key then Name keeps items that share a key next to each other; the result
            // is still one flat group, not one group per key.
            var tmpContacts = InitialContactsList.OrderBy(con => con.Key).ThenBy(con => con.Name).ToList();
            var groupedItems = new GroupedOC();
            foreach (var con in tmpContacts)
            {
                groupedItems.Add(con);
            }
           
            return
                new ObservableCollection<GroupedOC> { groupedItems };
        }

        public static async Task<bool> HasFoldersWithOffline(IEnumerable<NetFile> list)
        {
            var res = list.Where(e => e.IsDirectory);
            foreach (var e in res)
            {
                if (await OfflineDB.IsHasItemsInFolder(e.FullPath))
                    return true;
            }
            return false;
        }

        public static ObservableCollection<GroupedOC> Copy(ObservableCollection<GroupedOC> array)
        {
            var copied = new ObservableCollection<GroupedOC>();
            foreach(var groupedOc in array)
            {
                copied.Add(new GroupedOC(groupedOc));
            }
            return copied;
        }
        public static ObservableCollection<GroupedOC> CreateGroupedOC(Root r, NetFile Parent, bool doubleEncode = false)
        {
            var list = new GroupedOC();
            // The loop starts at 1 because the first PROPFIND response describes the requested
            // folder itself, and its href is passed on as the source path.
            for (int i = 1; i < r.Responses.Count; i++)
            {
                // In double-encoded mode the href is unescaped once before URL-decoding; decoding
                // only once would leave escape sequences in the names.
                var nf = doubleEncode ? GetNetFileD(r.Responses[i], Parent, r.Responses[0].href) : GetNetFile(r.Responses[i], Parent, r.Responses[0].href);
                // Only files can open locally; the extension is lower-cased before the lookup, so
                // "PHOTO.JPG" and "photo.jpg" are treated alike.
                nf.IsOpeningLocal = !nf.IsDirectory && TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(nf.Name, "/").ToLower());
                list.Add(nf);
            }
            
            return new ObservableCollection<GroupedOC> { list };
        }

        public static ObservableCollection<GroupedOC> CreateGroupedOCFromGroupPropfind(Root r)
        {
            return CreateGroupedOC(r, null, true);
        }
        public static List<NetFile> CreateList(Root r, NetFile parent)
        {
            // A null listing gives null rather than an empty list, so callers must check for it.
            if (r == null)
                return null;
            var list = new List<NetFile>();
            for (int i = 1; i < r.Responses.Count; i++)
            {
                var nf = GetNetFile(r.Responses[i], parent, r.Responses[0].href);
                list.Add(nf);

            }      
            return list;
        }
        public static NetFile CreateFile(Root r, NetFile parent)
        {
            if (r == null)
                return null;
            // The first response describes the requested item itself, so it becomes the single
            // file.
            return GetNetFile(r.Responses[0], parent, r.Responses[0].href);
        }
        public static NetFile GetNetFile(Response response, NetFile parent, string srchref)
        { 
            string text = WebUtility.UrlDecode(response.href);
            // The first five characters of the decoded href are dropped; the rest is used as a
            // "/"-separated path.
            var path = text.Remove(0, 5);
            // An empty or missing displayname falls back to the last segment of the path.
            var name = string.IsNullOrEmpty(response.propstat.prop.displayname) ? PathHelpers.GetName(path, "/") : response.propstat.prop.displayname;
            var nf = new NetFile(name, response.propstat.prop, parent);
            // Any status ending in "OK", such as "HTTP/1.1 200 OK", marks the item as present on
            // the server.
            nf.IsExistsOnline = response.propstat.status.EndsWith("OK");
            // Without a parent, Path comes from the href; for "/disk/a/b.jpg" the path "a/b.jpg"
            // gives parent path "a".
            if (parent == null)
            {
                var p = PathHelpers.GetParentPath(path, "/");
                nf.Path = p;
            }
            return nf;
        }

        static NetFile GetNetFileD(Response response, NetFile parent, string srchref)
        {
            string s = System.Uri.UnescapeDataString(response.href);
            string text = WebUtility.UrlDecode(s);
            var path = text.Remove(0, 5);
            var name = string.IsNullOrEmpty(response.propstat.prop.displayname) ? PathHelpers.GetName(path, "/") : response.propstat.prop.displayname;
            var nf = new NetFile(name, response.propstat.prop, parent);
            nf.IsExistsOnline = response.propstat.status.EndsWith("OK");
            if (parent == null)
            {
                var p = PathHelpers.GetParentPath(path, "/");
                nf.Path = p;
            }
            return nf;
        }


        /// <summary>
        /// Index 0 of the result always holds the folders, even when it is empty, so the date
        /// groups start at index 1.
        /// </summary>
        public static ObservableCollection<GroupedOC> CreateGroupedOCImages(Root r, NetFile Parent)
        {
            var groups = new ObservableCollection<GroupedOC>();
            var cfs = new List<NetFile>();
            int index = 0;
            var responses = r.Responses;
            string currentKey = string.Empty;
            int cstart = 1;
            // This expects the server to list folders before files; the first non-directory ends
            // the folder scan, and files are then grouped from that position on.
            for (cstart = 1; cstart < responses.Count; cstart++)
            {
                var nf = GetNetFile(responses[cstart], Parent, r.Responses[0].href);
                if (!nf.IsDirectory)
                    break;
                 // Folders never open locally.
                 nf.IsOpeningLocal = false;
                cfs.Add(nf);
            }
            if (cfs.Count > 0)
            {
                cfs.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));
                groups.Add(new GroupedOC(cfs));
            }
            else
            {
                groups.Add(new GroupedOC());
            }
            for (int i = cstart; i < responses.Count; i++)
            {
                var nf = GetNetFile(responses[i], Parent, r.Responses[0].href);
                string key = nf.Key;
                nf.IsOpeningLocal = TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(nf.Name, "/").ToLower());
                // A new group starts only when the key changes between neighbours, so the listing
                // must already be ordered by key; if keys are mixed, one key can end up in several
                // groups.
                if (key != currentKey)
                {
                    currentKey = key;
                    // The first file group reuses the empty slot at index 0 when there were no
                    // folders.
                    if (groups[index].Count() > 0)
                    {
                        groups.Add(new GroupedOC());
                        index++;
                    }
                }
                
                groups[index].Add(nf);

            }
            return groups;
        }
        public static ObservableCollection<GroupedOC> CreateGroupedOCImages(IEnumerable<NetFile> list)
        {
            var groups = new ObservableCollection<GroupedOC>();

            // Folders are sorted ordinally by name into the first group, which is left empty when
            // there are no folders.
            var cfs = list.Where(e => e.IsDirectory).ToList();
            if (cfs.Count > 0)
            {
                cfs.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));
                groups.Add(new GroupedOC(cfs));
            }
            else
            {
                groups.Add(new GroupedOC());
            }
            int index = 0;
            var res = list.Where(e => e.IsFile)
                    .OrderBy(e => e.ExifTime);
            string currentKey = string.Empty;
            foreach (var nf in res)
            {
                string key = nf.Key;

                if (key != currentKey)
                {
                    currentKey = key;
                    if (groups[index].Count() > 0)
                    {
                        groups.Add(new GroupedOC());
                        index++;
                    }
                }
                groups[index].Add(nf);

            }
            return groups;
        }
       
        public static string GetLongNamesMessage(IEnumerable<NetFile> withLongPath)
        {
            // An empty input gives an empty string, so callers can test the result instead of the
            // list.
            if (withLongPath.Count()> 0){
                var sb = new StringBuilder(Lang.TooLongPathInfo);
                sb.AppendLine();
                foreach (var nf in withLongPath)
                {
                    sb.AppendLine();
                    sb.AppendLine(nf.FullPath);
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public static string GetLongNameMessage(NetFile item)
        {
            return GetLongNamesMessage(new NetFile[]{item});
        }
        public static string GetLongNamesMessage(List<NetFile> withLongPath, StorageFolder destFolder)
        {
            if (withLongPath.Count > 0)
            {
                var sb = new StringBuilder(Lang.TooLongPathInfo);
                sb.AppendLine();
                foreach (var nf in withLongPath)
                {
                    sb.AppendLine();
                    // Shows where each file would be written in the destination folder, since that
                    // local path is the one too long.
                    sb.AppendLine(Path.Combine(destFolder.Path, nf.Name));
                }
                return sb.ToString();
            }
            return string.Empty;
        }
    }
}
