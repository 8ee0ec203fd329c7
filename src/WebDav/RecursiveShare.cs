using System.Collections.Generic;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;

namespace WebDav
{
    public static class RecursiveShare
    {
        private static Stack<NetFile> _files = new Stack<NetFile>();

        private static List<NetFile> _succFiles =
            new List<NetFile>();

        private static List<NetFile> _succFolders =
            new List<NetFile>();

        private static List<NetFile> _lnf =
            new List<NetFile>();

        private static bool _abort;
        private static CallbackListLinks _callback;
        /// <summary>
        /// Cleared when exactly one item is requested, so the link request omits the file name; any
        /// other count sets it again.
        /// </summary>
        private static bool _withFileName = true;
        
        /// <summary>
        /// Must run before GetLinks, since every outcome is reported through this callback.
        /// </summary>
        public static void Init(CallbackListLinks callbackFun)
        {
            _callback = callbackFun;
        }

        public static void GetLinks(Stack<NetFile> files)
        {
            if (WebDavData.CanWork)
            {
                _abort = false;

                // The caller's stack is used directly and is emptied as links are fetched, one Pop
                // per item.
                _files = files;

                if (_files.Count == 1)
                    _withFileName = false;
                else
                    _withFileName = true;

                // New lists are created on each run rather than cleared, because the previous
                // run's lists were handed to the callback.
                _succFiles = new List<NetFile>();
                _succFolders = new List<NetFile>();
                _lnf = new List<NetFile>();

                Share();
            }
            else
            {
                Exep();
            }
        }

        /// <summary>
        /// Takes one item and requests its link; ShareCallback continues the chain. An empty stack
        /// makes Pop throw, which is reported as a failure.
        /// </summary>
        private static void Share()
        {
            try
            {
                NetFile nf = _files.Pop();
                AlriRia.GetLink(nf, ShareCallback, _withFileName);
            }
            catch
            {
                Exep();
            }
        }

        /// <summary>
        /// Drops all partial results and reports the error with null lists, so the caller never
        /// gets a partial set of links.
        /// </summary>
        private static void Exep()
        {
            _abort = true;
            _files.Clear();
            _succFiles.Clear();
            _succFolders.Clear();
            _lnf.Clear();
            _callback(new NetResult(Lang.ErrLinkShare, false), null, null, null);
        }

        private static void NextFile()
        {
            // Success is reported only after the last item has been processed, with all links and
            // the files and folders sorted apart.
            if (_files.Count == 0)
                _callback(new NetResult(string.Empty, true), _lnf, _succFiles, _succFolders);
            else if (!_abort)
                Share();
        }

        private static void ShareCallback(NetResult nr, NetFile nf)
        {
            if (nr.Succeeded)
            {
                if (nf.IsDirectory)
                    _succFolders.Add(nf);
                else
                    _succFiles.Add(nf);

                if (nf != null)
                {
                    // The response text is taken as the item's public link.
                    nf.PublicUrl = nr.Response;
                    _lnf.Add(nf);
                }

                NextFile();
            }
            else
            {
                Exep();
            }
        }
    }
}
