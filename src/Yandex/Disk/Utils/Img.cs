/*
 * Reads images from the phone's media library and decodes small EXIF thumbnails from locally
 * stored JPEG files. The two properties chain together: LastCameraRollPicture reads the collection
 * returned by CameraRollRootImages. GetJpegThumb opens a file through LocalStorage, parses its
 * EXIF block and decodes only an embedded thumbnail. If there is no usable thumbnail it returns
 * null and never decodes the full image.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;
using Microsoft.Phone;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using ExifLib;
using Yandex.Disk.WP.Storage;


namespace Yandex.Disk.Utils
{
    public static class Img
    {
        /// <summary>
        /// Each read builds a new MediaLibrary and matches the album by the literal name "Camera
        /// Roll", taking the first match; null when no album has that name.
        /// </summary>
        public static PictureCollection CameraRollRootImages
        {
            get
            {
                var ml = new MediaLibrary();
                var root = ml.RootPictureAlbum;
                var d = root.Albums;
                var cr = from c in d where c.Name == "Camera Roll" select c;
                var cameraRoll = cr.FirstOrDefault();
                return cameraRoll == null ? null : cameraRoll.Pictures;
            }
        }

        /// <summary>
        /// Returns null for an empty or missing camera roll.
        /// </summary>
        public static Picture LastCameraRollPicture
        {
            get
            {
                var images = CameraRollRootImages;
                // Takes index 0 of the collection, which is the first picture in the media
                // library's order.
                if (images != null && images.Count > 0) return images[0]; else return null;
            }
        }

        /// <summary>
        /// Returns null when the thumbnail data is missing, empty, or 16000 bytes or longer. The
        /// file stream is closed before returning whether or not decoding ran.
        /// </summary>
        public static async Task<WriteableBitmap> GetJpegThumb(string JPEGpath)
        {
            WriteableBitmap ret = null;

            using (Stream fileStream = await LocalStorage.OpenReadStream(JPEGpath))
            {
                JpegInfo info = ExifReader.ReadJpeg(fileStream);
                if (info.ThumbnailData != null)
                {
                    if (info.ThumbnailData.Length > 0)
                    {
                        if (info.ThumbnailData.Length < 16000)
                        {
                            // Copying into a separate MemoryStream gives the decoder a stream that
                            // holds only the thumbnail bytes and not the whole file.
                            using (MemoryStream thumbStream = new MemoryStream())
                            {
                                thumbStream.Write(info.ThumbnailData, 0, info.ThumbnailSize);
                                // Rewinds the stream after the write, which leaves the position at
                                // the end; without this the decoder would start with no bytes to
                                // read.
                                thumbStream.Position = 0;
                                ret = PictureDecoder.DecodeJpeg(thumbStream);
                            }
                        }
                    }
                }
            }

            return ret;
        }
    }

    public class MD5CryptoServiceProvider : MD5
    {

    }
}
