/*
 * Builds a small display snapshot of a file being transferred (name, size, icon and optional
 * thumbnail) from a LocalFile, a StorageFile or a NetFile. Each constructor copies what its source
 * offers and picks the icon through SysHelpers. The StorageFile path loads its thumbnail
 * asynchronously after the constructor returns and reports a failed load through the ImageUpdate
 * event.
 */
using Yandex.Disk.WP.Utils;
using System;
using System.IO;
using Windows.Storage.Streams;
using Windows.Storage.FileProperties;
using Windows.Storage;
using System.Windows.Media.Imaging;

using System.Windows;
using System.IO.IsolatedStorage;

namespace Yandex.Disk.WP.Models.Files
{
    public class ProgressFile
    {
        public string Name;
        public object IconData;
        public BitmapImage ImageFile;
        public long Size;
        public string SizeString;
        public delegate void ImageUpdated();

        public ProgressFile(LocalFile item)
        {
            Size = item.Size;
            SizeString = item.SizeString;
            Name = item.DisplayName;
            IconData = SysHelpers.GetIconData(item.Type, item.IsDirectory, false, false);
            // A ready image stream takes priority: it is decoded in the background and the
            // constructor returns, skipping the thumbnail lookup.
            if (item.ImageFileStream != null)
            {
                ImageFile = new BitmapImage();
                ImageFile.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                ImageFile.SetSource(item.ImageFileStream);
                return;
            }

            if (item.IsImage && item.hasThumb)
                try
                {
                    ImageFile = new BitmapImage();
                    using (Stream stream = item.GetThumbStream())
                    {
                        ImageFile.SetSource(stream);
                    }
                }
                // Without a thumbnail the icon shows, as in InitImage.
                catch { ImageFile = null; }
        }
        /// <summary>
        /// Size and SizeString are not set here, so the caller has to supply the size. An
        /// InvalidOperationException leaves whatever fields were set before it was thrown.
        /// </summary>
        public ProgressFile(StorageFile item)
        {
            try
            {
                Name = item.Name;
                IconData = SysHelpers.GetIconData(item.FileType.ToLower(), item.IsOfType(StorageItemTypes.Folder), false, false);

                // Only image and video content gets a BitmapImage; InitImage is not awaited, so
                // the constructor returns before the thumbnail arrives.
                if (item.ContentType.StartsWith("image") || item.ContentType.StartsWith("video"))
                {
                    ImageFile = new BitmapImage();
                    ImageFile.CreateOptions = BitmapCreateOptions.BackgroundCreation;
                    InitImage(item);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// As async void, it never passes exceptions to the caller. On success the existing
        /// BitmapImage receives the source and no event is raised; on failure ImageFile is cleared
        /// and ImageUpdate tells listeners to read it again.
        /// </summary>
        public async void InitImage(StorageFile item)
        {
            try
            {
                var thumb = await item.GetThumbnailAsync(ThumbnailMode.DocumentsView);
                ImageFile.SetSource(thumb.AsStream());
            }
            catch (Exception)
            {
                ImageFile = null;
                if (ImageUpdate != null)
                    ImageUpdate();
            }
        }

        public event ImageUpdated ImageUpdate;

        public ProgressFile(NetFile item)
        {
            Size = item.Size;
            SizeString = item.SizeString;
            Name = item.DisplayName;
            IconData = SysHelpers.GetIconData(item.Type, item.IsDirectory, false, false);
            if (item.IsImage && item.HasThumb)
                try
                {
                    ImageFile = new BitmapImage();
                    using (Stream stream = item.GetThumbStream())
                    {
                        ImageFile.SetSource(stream);
                    }
                }
                // Without a thumbnail the icon shows, as in InitImage.
                catch { ImageFile = null; }
        }

    }
}
