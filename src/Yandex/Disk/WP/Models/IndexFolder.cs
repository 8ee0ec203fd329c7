/*
 * Builds an in-memory view of one remote folder's change index and reconciles it with locally
 * known files. Create asks IndexParser for a binary index of a NetFile folder. It then reads
 * IndexItem records from the buffer one after another and sorts each into the file list or the
 * folder list, deleting the local copies of entries marked deleted. Process then walks a caller's
 * list of local NetFiles, drops entries already in sync, copies status or forces a download for
 * the rest, and adds ancestor folders. IndexResult carries the raw buffer together with its
 * version string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.AlriRia;

namespace Yandex.Disk.WP.Models
{
    public class IndexFolder
    {
        /// <summary>
        /// Set from the Etag string of the index result; long.Parse throws if that string is not
        /// numeric.
        /// </summary>
        public long Index;
        private bool IsPhotoCamera;

        public string Name { get; protected set; }

        public string FullPath { get; protected set; }

        public string MpfsId { get; protected set; }
        private readonly List<IndexItem> _items = new List<IndexItem>();
        public List<IndexItem> Items => _items;

        private readonly List<IndexItem> _folders = new List<IndexItem>();
        public List<IndexItem> Folders => _folders;

        /// <summary>
        /// A value of -1 means "not computed". The first read of Size sums netFile.Size over Items
        /// and keeps the total until Process resets it; for example, items of 10 and 25 give 35.
        /// </summary>
        private long _size = -1;
        public long Size
        {
            get
            {
                if (_size == -1)
                {
                    _size = _items.Sum(e => e.netFile.Size);
                }
                return _size;
            }
        }

        /// <summary>
        /// Returns null when the parser yields no result. The token is checked before each record,
        /// so cancellation throws instead of returning a partial folder. Each IndexItem constructor
        /// consumes one record from the reader, and the loop stops when the stream position reaches
        /// its length.
        /// </summary>
        public static async Task<IndexFolder> Create(NetFile srcFolder, CancellationToken token)
        {       
            var parser = new IndexParser();
            IndexResult br = await parser.GetIndex(srcFolder);
            if (br == null)
                return null;
            var ni = new IndexFolder();
            ni.FullPath = srcFolder.FullPath;
            ni.Name = srcFolder.Name;
            ni.Index = long.Parse(br.Etag);
            ni.IsPhotoCamera = srcFolder.IsPhotoCamera;
            ni.MpfsId = srcFolder.MpfsId;
            using (Stream stream = br.Buffer.AsStream())
            {
                // The do-while always reads at least one record, so an empty buffer must be
                // skipped here; it yields a folder with no items.
                if (stream.Length > 0)
                {
                    using (var br0 = new BinaryReader(stream))
                    {
                        do
                        {
                            token.ThrowIfCancellationRequested();

                            IndexItem item = new IndexItem(br0);
                            await ni.AddAndCheckItem(item, srcFolder.FolderIndex);

                        } while (br0.BaseStream.Position < br0.BaseStream.Length);
                    }
                }
            }
           
            return ni;
        }

        /// <summary>
        /// The folder's own entry appears in its index as a directory with the same FullPath and is
        /// never added to the lists. When prevIndex is above 1, the local entry is removed through
        /// DeleteWitoutDestroy and MpfsId is taken from the index entry. All other entries go on to
        /// AddItem.
        /// </summary>
        private async Task AddAndCheckItem(IndexItem item,long prevIndex)
        {
            if (item.netFile.IsDirectory)
            {
                if (item.netFile.FullPath == FullPath)
                {
                    if (prevIndex > 1)
                    {
                        await OfflineStorage.DeleteWitoutDestroy(item.netFile);
                        MpfsId = item.netFile.MpfsId;
                    }
                    return;
                }
            }
            await AddItem(item);
        }

        private async Task AddItem(IndexItem item)
        {
            // Deleted entries are looked up in OfflineDB by path and removed from offline storage;
            // they never enter Items or Folders.
            if (item.IndexStatus == IndexFileStatus.Deleted)
            {
                NetFile res = await OfflineDB.GetItem(item.netFile.FullPath);
                
                NetFile file = res;
                await OfflineStorage.Delete(file);                
            }
            else
            {
                if (item.netFile.IsFile)
                {
                    Items.Add(item);
                }
                else
                {
                    // Subfolders inherit this folder's photo camera flag.
                    item.netFile.IsPhotoCamera = IsPhotoCamera;
                    Folders.Add(item);
                }
            }
        }

        /// <summary>
        /// Only index entries whose status is created-or-changed are matched by FullPath. A file
        /// matches when its Etag is equal, and a folder when its MpfsId is equal: access info is
        /// updated, and the entry is removed if already synced, otherwise it takes the local
        /// status. Unmatched local files are ignored.
        /// </summary>
        public async Task Process(IList<NetFile> list)
        {
            foreach (NetFile netFile in list)
            {
                if (netFile.IsFile)
                {
                    int index = _items.FindIndex(e => e.netFile.FullPath.Equals(netFile.FullPath));
                    if (index != -1)
                    {
                        if (_items[index].IndexStatus == IndexFileStatus.FileCreatedOrChanged)
                        {
                            if (_items[index].netFile.Etag == netFile.Etag)
                            {
                                await OfflineDB.UpdateAccessInfo(_items[index].netFile);

                                if (netFile.IsSynced)
                                {
                                    _items.RemoveAt(index);
                                }
                                else
                                {
                                    _items[index].netFile.Status = netFile.Status;
                                }
                            }
                            else
                            {
                                // ошибка данных -  перезаписываем
                                _items[index].netFile.Status = OfflineStatus.ForceDownload;
                            }
                        }
                    }
                }
                else
                {
                    int index = _folders.FindIndex(e => e.netFile.FullPath.Equals(netFile.FullPath));
                    if (index != -1)
                    {
                        if (_folders[index].IndexStatus == IndexFileStatus.FolderCreatedOrChanged)
                        {
                            if (_folders[index].netFile.MpfsId == netFile.MpfsId)
                            {
                                await OfflineDB.UpdateAccessInfo(_folders[index].netFile);

                                if (netFile.IsSynced)
                                {
                                    _folders.RemoveAt(index);
                                }
                                else
                                {
                                    _folders[index].netFile.Status = netFile.Status;
                                }
                            }
                            else
                            {
                                // ошибка данных  - удаляем

                                await OfflineStorage.Delete(netFile);
                                
                            }
                        }
                    }
                    else
                    {
                        // An unknown local folder is kept when some indexed entry's Path contains
                        // its FullPath; for example, local "/a" with an indexed item under "/a/b".
                        if (Folders.Any(e => e.netFile.Path.Contains(netFile.FullPath)) || Items.Any(e => e.netFile.Path.Contains(netFile.FullPath)))
                        {
                            Folders.Add(new IndexItem(netFile));
                        }
                    }
                }
            }
            // Removals change the total, so the cache is cleared and Size is recomputed on its
            // next read.
            _size = -1;
        }
    }

    /// <summary>
    /// Pairs the index buffer with its version string, which Create parses as a long.
    /// </summary>
    public class IndexResult
    {
        public IBuffer Buffer { get; protected set; }

        public string Etag { get; protected set; }

        public IndexResult(IBuffer buffer, string index)
        {
            this.Buffer = buffer;
            this.Etag = index;
        }
    }
}
