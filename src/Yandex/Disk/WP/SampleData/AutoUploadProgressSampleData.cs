/*
 * Fixed design-time values for an upload progress view in a waiting, not processing, state. The
 * Russian text shows 4 of 24 uploaded with 324 MB left, and a small image comes from the app's
 * Images folder.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Yandex.Disk.WP.SampleData
{
    public class AutoUploadProgressSampleData
    {
        public bool IsWaiting
        {
            get { return true; }
        }
        public bool IsProcessing
        {
            get { return false; }
        }
        public bool isDown
        {
            get { return true; }
        }
        public int totalCount
        {
            get { return 4; }
        }
        public int count
        {
            get { return 24; }
        }
        
        /// <summary>
        /// The text hard-codes the same 4 and 24 that totalCount and count return, so edits must
        /// change both.
        /// </summary>
        public string TextProgress
        {
            get { return "4 из 24 загружено (324 Мб осталось)"; }
        }

        public BitmapImage ImageFile
        {
            get { return new BitmapImage(new Uri(@"/Images/small/10.png", UriKind.Relative)); }
        }
    }
}
