/*
 * Fixed design-time values for the PhotoWizzadViewModel view. They give two radio options in
 * Russian, only over Wi-Fi and over any network, with the first checked. They also give enable and
 * later button captions and a promo image from the Assets folder.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Yandex.Disk.WP.SampleData
{
     #region PhotoWizzadViewModel

    public class PhotoWizzadViewModelSampleData
    {
        public string rb1_text
        {
            get { return "Только по Wi-Fi"; }
        }
        public string rb2_text
        {
            get { return "По любой сети"; }
        }
        public string bt1_text
        {
            get { return "включить"; }
        }
        public string bt2_text
        {
            get { return "позже"; }
        }
        public bool rb1_checked
        {
            get { return true; }
        }
        public BitmapImage PromoImage
        {
            get { return new BitmapImage(new Uri("/Assets/Images/appbar/promo.png", UriKind.Relative)); }
        }
    }

    #endregion
}
