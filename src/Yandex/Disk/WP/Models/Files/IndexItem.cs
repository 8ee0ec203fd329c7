/*
 * Turns one entry of a binary index stream into a NetFile and a SHA-256 hex string, or wraps an
 * existing NetFile with an Unknown status. The reading constructor takes fields strictly in stream
 * order: a LEB128 value holding the status in its low two bits and flags above them, then the
 * fields for that status, then the path, then optional media fields. Fields the code ignores are
 * still read, so later reads start at the right byte.
 */
using System;
using Windows.Security.Cryptography;
using System.Runtime.InteropServices.WindowsRuntime;
using System.IO;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;

namespace Yandex.Disk.WP.Models.Files
{
    public class IndexItem
    {
        private const Int32 FLAG_PUBLIC = 1 << 2;
        private const Int32 FLAG_SHARED = 1 << 4;
        private const Int32 FLAG_SHARED_OWNER = 1 << 5;
        private const Int32 FLAG_READONLY = 1 << 6;
        private const Int32 FLAG_HAS_META = 1 << 8;
        private const Int32 FLAG_HAS_MEDIA_EXT = 1 << 9;
        private const Int32 FLAG_HAS_PREVIEW = 1 << 10;

        public string Sha256 { get; set; }
        public IndexFileStatus IndexStatus { get; protected set; }

        public NetFile netFile = new NetFile();

        public NetFile File
        {
            get { return netFile; }
        }

        /// <summary>
        /// Left out of the download: its local path would be too long.
        /// </summary>
        public bool IsExcepted
        {
            get { return netFile.IsHasTooLongLocalPath; }
        }

        /// <summary>
        /// True only when every bit of mask is set in x. For example, flags 0x50 with mask 0x40
        /// gives true, and with mask 0x20 gives false.
        /// </summary>
        private bool isMaskSet(Int64 x, Int64 mask)
        {
            return ((x & mask) == mask);
        }

        public IndexItem(BinaryReader br)
        {
            Int64 statusFlags = br.DecodeLeb128();
            // Example: statusFlags 0x45 gives status value 1 and flags 0x44, which are the
            // read-only (0x40) and public (0x04) bits.
            IndexStatus = (IndexFileStatus)(statusFlags & 0x3);
            Int64 flags = statusFlags & ~0x3;

            switch (IndexStatus)
            {
                case IndexFileStatus.FileCreatedOrChanged:
                    // A file entry holds an id, a 16-byte ETag written as 32 hex characters, a
                    // 32-byte hash written as 64 hex characters, and a LEB128 size.
                    netFile.MpfsId = br.DecodeStringWithLeb128Lenght();
                    //eTag
                    netFile.Etag = CryptographicBuffer.EncodeToHexString(br.ReadBytes(16).AsBuffer());
                    //sha256
                    Sha256 = CryptographicBuffer.EncodeToHexString(br.ReadBytes(32).AsBuffer());
                    //size
                    netFile.Size = br.DecodeLeb128();
                    netFile.IsDirectory = false;
                    break;
                case IndexFileStatus.FolderCreatedOrChanged:
                    netFile.MpfsId = br.DecodeStringWithLeb128Lenght();
                    netFile.IsDirectory = true;
                    break;
                case IndexFileStatus.NotUsed:
                    // The string is read and thrown away only to move the reader past it.
                    br.DecodeStringWithLeb128Lenght();
                    break;
                // Nothing comes before the path here, so MpfsId, Etag and Sha256 stay unset.
                case IndexFileStatus.Deleted:
                    break;
                default:
                    break;
            }

            //путь до файла полный
            netFile.FullPath = "/" + br.DecodeStringWithLeb128Lenght();
            //путь до файла без имени файла
            netFile.Path = PathHelpers.GetParentPath(netFile.FullPath);
            //имя файла
            netFile.Name = PathHelpers.GetName(netFile.FullPath);

            //открывается ли локально файл
            netFile.IsOpeningLocal = netFile.IsFile ? TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(netFile.Name).ToLower()) : false;

            netFile.IsReadOnly = isMaskSet(flags, FLAG_READONLY);
            // Either shared bit, 0x10 or 0x20, marks the item as shared.
            netFile.Shared = isMaskSet(flags, FLAG_SHARED) || isMaskSet(flags, FLAG_SHARED_OWNER);
            if (isMaskSet(flags, FLAG_PUBLIC))
            {
                // The entry carries no URL, so only a marker string is stored.
                netFile.PublicUrl = "Unknown";
            }
            netFile.Status = OfflineStatus.None;
            if (isMaskSet(flags, FLAG_HAS_MEDIA_EXT))
            {
                // The media block holds a value that is skipped, a Unix timestamp and two strings
                // that are skipped. All of them must be read to stay in step with the stream.
                br.DecodeLeb128();
                //time.сделанные фото и видео
                var timePhotoVideo = br.DecodeLeb128();
                // A zero timestamp leaves ExifTime unset.
                if (timePhotoVideo != 0)
                {
                    netFile.ExifTime = TimeHelpers.ConvertFromUnixTimestamp(timePhotoVideo);
                }
                br.DecodeStringWithLeb128Lenght();
                br.DecodeStringWithLeb128Lenght();
            }
        }

        /// <summary>
        /// Nothing is read from a stream here, so Sha256 stays null.
        /// </summary>
        public IndexItem(NetFile item)
        {
            netFile = item;
            IndexStatus = IndexFileStatus.Unknown;
        }

        public override String ToString()
        {
            // Fields are joined with spaces, and a null Etag or Sha256 becomes empty text.
            return netFile.FullPath + " " + netFile.Path + " " + netFile.Name
                + " " + netFile.Size + " " + netFile.Status + " IsDirectory " + netFile.IsDirectory
                + " " + netFile.Etag + " " + Sha256;
        }
    }
}
