/*
 * Fixed design-time values for a download progress view that is processing at 90 percent on item 8
 * of 9. It also supplies a file name, Russian progress text and a small image from the app's
 * Images folder.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Yandex.Disk.WP.SampleData
{
    public class DownProgressSampleData
    {
        public bool IsWaiting
        {
            get { return false; }
        }
        public bool IsProcessing
        {
            get { return true; }
        }
        public int percents
        {
            get { return 90; }
        }
        public bool isDown
        {
            get { return true; }
        }
        public bool HasCount
        {
            get { return true; }
        }
        public string Name
        {
            get { return "New File"; }
        }
        /// <summary>
        /// The 90% here repeats percents, and CountString repeats the item counter, so edits must
        /// keep all three matching.
        /// </summary>
        public string TextProgress
        {
            get { return "Сохранение: 90% [3,92 Mb/4,16 Мб]"; }
        }
        public string CountString
        {
            get { return "[8/9]"; }
        }

        public BitmapImage ImageFile
        {
            get { return new BitmapImage(new Uri(@"/Images/small/10.png", UriKind.Relative)); }
        }
    }
}
