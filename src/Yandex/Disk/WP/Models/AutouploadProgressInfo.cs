using System.Threading.Tasks;
using Windows.Storage;
using Yandex.Disk.WP.Portable.Lang;

namespace Yandex.Disk.WP.Models
{
    /// <summary>
    /// The progress bar of the camera roll's autoupload.
    /// </summary>
    public class AutouploadProgressInfo : NetProgressInfo
    {
        /// <summary>
        /// The photo now sent; prevSucc tells whether the one before it was sent.
        /// </summary>
        public async Task StartItem(StorageFile file, bool prevSucc)
        {
            var properties = await file.GetBasicPropertiesAsync();
            await StartItem(file, Lang.FilesUpP, properties.Size);
        }
    }
}
