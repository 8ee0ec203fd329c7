// Stand-in for the WebDAV disk server the app talks to: a folder of this machine is the disk. It
// accepts one OAuth token (others get 401) and answers, computed from the folder, the requests the app
// sends: PROPFIND listings (Depth, sort, order, offset, amount), quota, client settings and
// X-Yandex-Multiple batches; PROPPATCH (publish a folder, the autoupload setting); POST ?publish and
// the push subscriptions; GET of files (also ?preview, ?stream=video, ?index, /?userinfo); HEAD; PUT
// (probe by hashes, then the bytes, resumable by Content-Range); MKCOL; DELETE; MOVE (also grouped).
// "/photostream/..." is the camera folder. It records every request in Log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Servers
{
    public class DiskServer : LoopbackServer
    {
        public const string CameraFolder = "Фотокамера";

        class Upload
        {
            public string Md5;
            public long Size;
            public string Part;
        }

        public class Push
        {
            public string Action;
            public string Token;
            public string Ids;
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        readonly string _parts = Path.Combine(Path.GetTempPath(), "disk-uploads-" + Guid.NewGuid().ToString("N"));

        public DiskServer(string root, string token)
        {
            Root = Path.GetFullPath(root);
            Token = token;
            Directory.CreateDirectory(Root);
        }

        public string Root { get; private set; }
        public string Token { get; private set; }
        /// <summary>
        /// The limit is a fixed 10 GiB unless a caller sets the field, whereas the real disk
        /// reports the account's own quota. Used space is summed again from the files under Root on
        /// every request.
        /// </summary>
        public long QuotaLimit = 10L * 1024 * 1024 * 1024;
        public string Autoupload = "off";
        public readonly Dictionary<string, string> Published = new Dictionary<string, string>();
        public readonly List<Push> Pushes = new List<Push>();
        public readonly List<string> Log = new List<string>();

        static string Md5(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        static string FileMd5(string file)
        {
            using (var s = File.OpenRead(file))
                return Convert.ToHexString(MD5.HashData(s)).ToLowerInvariant();
        }

        static string X(string s)
        {
            return SecurityElement.Escape(s);
        }

        /// <summary>A disk path ("/a/b") from a request path: "/disk/a/b", "/photostream/b" or "/a/b".</summary>
        static string DiskPath(string requestPath)
        {
            var path = "/" + string.Join("/", Uri.UnescapeDataString(requestPath).Split('/').Where(p => p.Length > 0));
            if (path == "/disk" || path.StartsWith("/disk/")) path = path.Substring(5);
            else if (path == "/photostream" || path.StartsWith("/photostream/")) path = "/" + CameraFolder + path.Substring(12);
            return path.Length == 0 ? "/" : path;
        }

        string Local(string diskPath)
        {
            return Path.Combine(Root, diskPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        string Href(string diskPath, bool isDir, bool twice)
        {
            var href = "/disk" + string.Concat(diskPath.Split('/').Where(p => p.Length > 0).Select(p => "/" + Uri.EscapeDataString(p)));
            if (twice) href = Uri.EscapeDataString(href).Replace("%2F", "/");
            return isDir && !href.EndsWith("/") ? href + "/" : href;
        }

        long Used()
        {
            return Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }

        static long UnixTime(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static bool IsMedia(string name)
        {
            var ext = Path.GetExtension(name).ToLowerInvariant();
            return new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".mp4", ".mov", ".3gp" }.Contains(ext);
        }

        static string ContentType(string name)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }

        string Response(string diskPath, bool twice)
        {
            var local = Local(diskPath);
            bool isDir = Directory.Exists(local);
            if (!isDir && !File.Exists(local))
                return "<d:response><d:href>" + X(Href(diskPath, false, twice)) + "</d:href><d:propstat><d:prop/><d:status>HTTP/1.1 404 Not Found</d:status></d:propstat></d:response>";
            var name = diskPath == "/" ? "disk" : Path.GetFileName(local);
            var sb = new StringBuilder("<d:response><d:href>" + X(Href(diskPath, isDir, twice)) + "</d:href><d:propstat><d:prop>");
            sb.Append("<d:displayname>" + X(name) + "</d:displayname>");
            sb.Append("<d:creationdate>" + (isDir ? Directory.GetCreationTimeUtc(local) : File.GetCreationTimeUtc(local)).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</d:creationdate>");
            if (!isDir)
            {
                sb.Append("<d:getcontentlength>" + new FileInfo(local).Length + "</d:getcontentlength>");
                sb.Append("<d:getcontenttype>" + ContentType(name) + "</d:getcontenttype>");
                sb.Append("<d:getetag>" + FileMd5(local) + "</d:getetag>");
                if (IsMedia(name))
                    sb.Append("<y:etime>" + UnixTime(File.GetLastWriteTimeUtc(local)) + "</y:etime>");
            }
            sb.Append("<y:mpfs_file_id>" + Md5(Encoding.UTF8.GetBytes(diskPath)) + "</y:mpfs_file_id><y:shared>false</y:shared><y:readonly>false</y:readonly>");
            string url;
            if (Published.TryGetValue(diskPath, out url))
                sb.Append("<y:public_url>" + X(url) + "</y:public_url>");
            sb.Append("</d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>");
            return sb.ToString();
        }

        static string Multistatus(string responses)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><d:multistatus xmlns:d=\"DAV:\" xmlns:y=\"urn:yandex:disk:meta\">" + responses + "</d:multistatus>";
        }

        static List<string> Resources(string body)
        {
            return Regex.Matches(body, "<resource[^>]*path=\"([^\"]*)\"").Cast<Match>().Select(m => DiskPath(m.Groups[1].Value)).ToList();
        }

        protected override void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var bytes = new MemoryStream();
            request.InputStream.CopyTo(bytes);
            var body = Encoding.UTF8.GetString(bytes.ToArray());
            lock (Log) Log.Add(request.HttpMethod + " " + request.RawUrl);
            if (request.Headers["Authorization"] != "OAuth " + Token)
            {
                Reply(context, 401);
                return;
            }
            lock (_lock)
            {
                var query = request.Url.Query.TrimStart('?');
                var path = DiskPath(request.Url.AbsolutePath);
                switch (request.HttpMethod)
                {
                    case "PROPFIND": Propfind(context, path, body, query); return;
                    case "PROPPATCH": Proppatch(context, path, body); return;
                    case "POST": Post(context, path, body, query); return;
                    case "GET": Get(context, path, query); return;
                    case "HEAD": Head(context, path); return;
                    case "PUT": Put(context, path, bytes.ToArray()); return;
                    case "MKCOL": Mkcol(context, path, query); return;
                    case "DELETE": Delete(context, path); return;
                    case "MOVE": Move(context, path, body); return;
                }
                Reply(context, 405);
            }
        }

        void Propfind(HttpListenerContext context, string path, string body, string query)
        {
            if (context.Request.Headers["X-Yandex-Multiple"] == "Y")
            {
                Reply(context, 207, Multistatus(string.Concat(Resources(body).Select(r => Response(r, true)))));
                return;
            }
            var local = Local(path);
            if (!Directory.Exists(local) && !File.Exists(local))
            {
                Reply(context, 404);
                return;
            }
            if (body.Contains("quota-available-bytes"))
            {
                long used = Used();
                var prop = "<d:quota-available-bytes>" + Math.Max(0, QuotaLimit - used) + "</d:quota-available-bytes><d:quota-used-bytes>" + used
                    + "</d:quota-used-bytes><y:quota-limit-bytes>" + QuotaLimit + "</y:quota-limit-bytes>";
                if (body.Contains("default-folders"))
                    prop += "<y:default-folders xmlns=\"urn:yandex:disk:meta\"><photostream>/disk/" + X(CameraFolder) + "</photostream><downloads>/disk/Downloads</downloads></y:default-folders>";
                Reply(context, 207, Multistatus("<d:response><d:href>/disk/</d:href><d:propstat><d:prop>" + prop + "</d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>"));
                return;
            }
            if (body.Contains("photostream"))
            {
                Reply(context, 207, Multistatus("<d:response><d:href>/disk/</d:href><d:propstat><d:prop><y:photostream xmlns=\"urn:yandex:disk:meta\"><autoupload>"
                    + X(Autoupload) + "</autoupload></y:photostream></d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>"));
                return;
            }
            var items = new List<string>();
            if (context.Request.Headers["Depth"] != "0" && Directory.Exists(local))
            {
                var args = query.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                Func<string, IComparable> key = args.ContainsKey("sort") && args["sort"] == "etime" ? (Func<string, IComparable>)(f => File.GetLastWriteTimeUtc(f)) : f => Path.GetFileName(f);
                bool desc = args.ContainsKey("order") && args["order"] == "desc";
                // Folders come before files.
                IEnumerable<string> children = desc ? Directory.GetDirectories(local).OrderByDescending(key).Concat(Directory.GetFiles(local).OrderByDescending(key))
                                                    : Directory.GetDirectories(local).OrderBy(key).Concat(Directory.GetFiles(local).OrderBy(key));
                if (args.ContainsKey("offset")) children = children.Skip(int.Parse(args["offset"]));
                if (args.ContainsKey("amount")) children = children.Take(int.Parse(args["amount"]));
                items.AddRange(children.Select(c => (path == "/" ? "" : path) + "/" + Path.GetFileName(c)));
            }
            Reply(context, 207, Multistatus(Response(path, false) + string.Concat(items.Select(i => Response(i, false)))));
        }

        void Proppatch(HttpListenerContext context, string path, string body)
        {
            var local = Local(path);
            var autoupload = Regex.Match(body, "<autoupload>([^<]*)</autoupload>");
            if (autoupload.Success)
            {
                Autoupload = autoupload.Groups[1].Value;
                Reply(context, 207, Multistatus("<d:response><d:href>/disk/</d:href><d:propstat><d:prop><y:photostream/></d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>"));
                return;
            }
            if (!Directory.Exists(local) && !File.Exists(local))
            {
                Reply(context, 404);
                return;
            }
            var url = Publish(path);
            Reply(context, 207, Multistatus("<d:response><d:href>" + X(Href(path, Directory.Exists(local), false)) + "</d:href><d:propstat><d:prop><public_url xmlns=\"urn:yandex:disk:meta\">"
                + X(url) + "</public_url></d:prop><d:status>HTTP/1.1 200 OK</d:status></d:propstat></d:response>"));
        }

        string Publish(string path)
        {
            string url;
            if (!Published.TryGetValue(path, out url))
                Published[path] = url = BaseUrl + "/public/" + Md5(Encoding.UTF8.GetBytes(path)).Substring(0, 12);
            return url;
        }

        void Post(HttpListenerContext context, string path, string body, string query)
        {
            var args = query.Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            if (args.ContainsKey("push"))
            {
                lock (Pushes) Pushes.Add(new Push { Action = args["push"], Token = args.ContainsKey("token") ? args["token"] : null, Ids = body });
                Reply(context, 200);
                return;
            }
            if (args.ContainsKey("publish") && File.Exists(Local(path)))
            {
                context.Response.RedirectLocation = Publish(path);
                Reply(context, 302);
                return;
            }
            Reply(context, 404);
        }

        void Get(HttpListenerContext context, string path, string query)
        {
            var local = Local(path);
            var args = query.Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            if (path == "/" && args.ContainsKey("userinfo"))
            {
                // This answers the user-info request with an empty body, whereas the real service
                // puts the account's login in it.
                Reply(context, 200, "");
                return;
            }
            if (args.ContainsKey("index") && Directory.Exists(local))
            {
                Index(context, path, local);
                return;
            }
            if (!File.Exists(local))
            {
                Reply(context, 404);
                return;
            }
            if (args.ContainsKey("stream"))
            {
                var isVideo = ContentType(local).StartsWith("video");
                Reply(context, 200, isVideo ? "{\"duration\":0,\"streamUrl\":\"" + BaseUrl + Href(path, false, false) + "\"}" : "{\"error\":\"NotVideo\",\"message\":\"Not a video\"}", "application/json");
                return;
            }
            if (args.ContainsKey("preview") && !ContentType(local).StartsWith("image"))
            {
                Reply(context, 404);
                return;
            }
            // A preview is the picture itself: there is no renderer here.
            var data = File.ReadAllBytes(local);
            long from = 0;
            // Only the start of the Range header is read. So "bytes=10-19" still sends everything
            // from byte 10 to the end, and the 206 carries no Content-Range header. A standard
            // HTTP server would send only bytes 10 through 19 and name them in Content-Range.
            var range = Regex.Match(context.Request.Headers["Range"] ?? "", @"bytes=(\d+)-");
            if (range.Success)
            {
                from = long.Parse(range.Groups[1].Value);
                context.Response.StatusCode = 206;
            }
            context.Response.ContentType = ContentType(local);
            context.Response.ContentLength64 = data.Length - from;
            context.Response.OutputStream.Write(data, (int)from, (int)(data.Length - from));
        }

        /// <summary>
        /// The folder's index: a record for each item in it, at any depth, and the index number as
        /// its ETag.
        /// </summary>
        void Index(HttpListenerContext context, string path, string local)
        {
            var records = new MemoryStream();
            var state = new StringBuilder();
            foreach (var entry in Directory.EnumerateFileSystemEntries(local, "*", SearchOption.AllDirectories).OrderBy(e => e, StringComparer.Ordinal))
            {
                var diskPath = "/" + Path.GetRelativePath(Root, entry).Replace(Path.DirectorySeparatorChar, '/');
                bool isDir = Directory.Exists(entry);
                long flags = Published.ContainsKey(diskPath) ? 1 << 2 : 0;
                bool media = !isDir && IsMedia(entry);
                if (media) flags |= 1 << 9;
                Leb(records, (isDir ? 2 : 1) | flags);
                Str(records, Md5(Encoding.UTF8.GetBytes(diskPath)));
                if (!isDir)
                {
                    var data = File.ReadAllBytes(entry);
                    records.Write(MD5.HashData(data));
                    records.Write(SHA256.HashData(data));
                    Leb(records, data.Length);
                    state.Append(Md5(data));
                }
                Str(records, diskPath.TrimStart('/'));
                if (media)
                {
                    Leb(records, 0);
                    Leb(records, UnixTime(File.GetLastWriteTimeUtc(entry)));
                    Str(records, "");
                    Str(records, "");
                }
                state.Append(diskPath);
            }
            // The index number changes with the folder's contents; 0 and 1 mean none to the app.
            var index = (BitConverter.ToInt64(MD5.HashData(Encoding.UTF8.GetBytes(state.ToString())), 0) & long.MaxValue) / 2 + 2;
            context.Response.AddHeader("ETag", index.ToString(CultureInfo.InvariantCulture));
            var bytes = records.ToArray();
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void Leb(Stream s, long value)
        {
            do
            {
                var b = (byte)(value & 0x7F);
                value >>= 7;
                s.WriteByte(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }

        static void Str(Stream s, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            Leb(s, bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        void Head(HttpListenerContext context, string path)
        {
            var local = Local(path);
            var md5 = context.Request.Headers["X-Yandex-Target-MD5"];
            Upload upload;
            long? held = null;
            if (md5 != null && _uploads.TryGetValue(path, out upload) && upload.Md5 == md5)
                held = new FileInfo(upload.Part).Length;
            else if (File.Exists(local) && (md5 == null || FileMd5(local) == md5))
                held = new FileInfo(local).Length;
            if (held == null)
            {
                Reply(context, 404);
                return;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentLength64 = held.Value;
        }

        void Put(HttpListenerContext context, string path, byte[] data)
        {
            var request = context.Request;
            var local = Local(path);
            var md5 = request.Headers["X-Yandex-Target-MD5"];
            var range = Regex.Match(request.Headers["Content-Range"] ?? "", @"bytes (\d+)-(\d+)/(\d+)");
            long total = range.Success ? long.Parse(range.Groups[3].Value) : request.ContentLength64;
            if (Directory.Exists(local))
            {
                Reply(context, 409);
                return;
            }
            // Photostream uploads make the camera folder as they need it.
            if (request.Url.AbsolutePath.StartsWith("/photostream/"))
                Directory.CreateDirectory(Path.GetDirectoryName(local));
            if (!Directory.Exists(Path.GetDirectoryName(local)))
            {
                Reply(context, 409);
                return;
            }
            if (Used() + total > QuotaLimit)
            {
                Reply(context, 507);
                return;
            }
            Upload upload;
            if (request.ContentLength64 == 0 && total > 0)
            {
                // The probe: content the disk holds already is not sent again.
                var same = md5 == null ? null : Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).FirstOrDefault(f => FileMd5(f) == md5);
                if (same != null)
                {
                    if (same != local) File.Copy(same, local, true);
                    Reply(context, 201);
                    return;
                }
                if (!_uploads.TryGetValue(path, out upload) || upload.Md5 != md5)
                {
                    Directory.CreateDirectory(_parts);
                    _uploads[path] = new Upload { Md5 = md5, Size = total, Part = Path.Combine(_parts, Guid.NewGuid().ToString("N")) };
                    File.WriteAllBytes(_uploads[path].Part, new byte[0]);
                }
                context.Response.RedirectLocation = BaseUrl + Href(path, false, false);
                Reply(context, 302);
                return;
            }
            if (!_uploads.TryGetValue(path, out upload))
            {
                Directory.CreateDirectory(_parts);
                _uploads[path] = upload = new Upload { Md5 = md5, Size = total, Part = Path.Combine(_parts, Guid.NewGuid().ToString("N")) };
            }
            long from = range.Success ? long.Parse(range.Groups[1].Value) : 0;
            using (var part = new FileStream(upload.Part, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (from > part.Length)
                {
                    Reply(context, 416);
                    return;
                }
                part.SetLength(from);
                part.Position = from;
                part.Write(data, 0, data.Length);
            }
            if (new FileInfo(upload.Part).Length < upload.Size)
            {
                Reply(context, 202);
                return;
            }
            _uploads.Remove(path);
            if (upload.Md5 != null && FileMd5(upload.Part) != upload.Md5)
            {
                File.Delete(upload.Part);
                Reply(context, 400);
                return;
            }
            File.Move(upload.Part, local, true);
            Reply(context, 201);
        }

        void Mkcol(HttpListenerContext context, string path, string query)
        {
            var local = Local(path);
            if (Directory.Exists(local) || File.Exists(local))
            {
                Reply(context, query == "default" ? 201 : 405);
                return;
            }
            if (!Directory.Exists(Path.GetDirectoryName(local.TrimEnd(Path.DirectorySeparatorChar))))
            {
                Reply(context, 409);
                return;
            }
            Directory.CreateDirectory(local);
            Reply(context, 201);
        }

        void Delete(HttpListenerContext context, string path)
        {
            var local = Local(path);
            if (Directory.Exists(local)) Directory.Delete(local, true);
            else if (File.Exists(local)) File.Delete(local);
            else
            {
                Reply(context, 404);
                return;
            }
            foreach (var key in Published.Keys.Where(k => k == path || k.StartsWith(path + "/")).ToList())
                Published.Remove(key);
            Reply(context, 204);
        }

        /// <summary>Moves the item; false when the target exists and may not be overwritten.</summary>
        bool MoveItem(string from, string to, bool overwrite)
        {
            var source = Local(from);
            var target = Local(to);
            if (Directory.Exists(target) || File.Exists(target))
            {
                if (!overwrite) return false;
                if (Directory.Exists(target)) Directory.Delete(target, true);
                else File.Delete(target);
            }
            if (Directory.Exists(source)) Directory.Move(source, target);
            else File.Move(source, target);
            foreach (var key in Published.Keys.Where(k => k == from || k.StartsWith(from + "/")).ToList())
            {
                Published[to + key.Substring(from.Length)] = Published[key];
                Published.Remove(key);
            }
            return true;
        }

        void Move(HttpListenerContext context, string path, string body)
        {
            var destination = DiskPath(context.Request.Headers["Destination"] ?? "");
            bool overwrite = context.Request.Headers["Overwrite"] != "F";
            if (context.Request.Headers["X-Yandex-Multiple"] == "Y")
            {
                var responses = new StringBuilder();
                foreach (var resource in Resources(body))
                {
                    var name = resource.Substring(resource.LastIndexOf('/') + 1);
                    var to = (destination == "/" ? "" : destination) + "/" + name;
                    string status;
                    if (!Directory.Exists(Local(resource)) && !File.Exists(Local(resource))) status = "404 Not Found";
                    else status = MoveItem(resource, to, overwrite) ? "200 OK" : "412 Precondition Failed";
                    responses.Append("<d:response><d:href>" + X(Href(resource, false, false)) + "</d:href><d:status>HTTP/1.1 " + status + "</d:status></d:response>");
                }
                Reply(context, 207, Multistatus(responses.ToString()));
                return;
            }
            if (!Directory.Exists(Local(path)) && !File.Exists(Local(path)))
            {
                Reply(context, 404);
                return;
            }
            if (!Directory.Exists(Path.GetDirectoryName(Local(destination))))
            {
                Reply(context, 409);
                return;
            }
            Reply(context, MoveItem(path, destination, overwrite) ? 201 : 412);
        }
    }
}
