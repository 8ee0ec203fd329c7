/*
 * Reports an analytics event for the skip button, then navigates the page currently shown in the
 * app's root frame to the photo wizard page.
 */
using Microsoft.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Yandex.Disk.WP;
using Yandex.Metrica;

namespace Yandex.Disk.Utils
{
    class WizzardFunc
    {
        public static void GoToPhotoWizzard()
        {
            YandexMetrica.ReportEvent("PhotoWizzard skip Button");
            var app = Application.Current as App;
            // If the root frame's content is not a PhoneApplicationPage, the cast yields null and
            // the navigation call throws.
            var frame = app.RootFrame.Content as PhoneApplicationPage;
            frame.NavigationService.Navigate(new Uri("/Views/PhotoWizzadPage.xaml", UriKind.Relative));
        }
    }
}
