/*
 * Overrides an about-screen base class with this app's values: a localized name and license link,
 * fixed identifier strings, the device id, and navigation to an application list view that lives
 * in another assembly.
 */
using System;
using System.Collections;
using System.Windows;
using Yandex.App.Information.ViewModels;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.ViewModels
{
    public class AboutViewModel : AboutViewModelBaseWp
    {
        public override string ApplicationName
        {
            get { return Lang.AppName; }
        }
        public override string FeedbackEmail
        {
            get { return "support@mobile-app.example"; }
        }
        public override int PublishYear
        {
            get { return 2014; }
        }
        public override string ApplicationId
        {
            get { return "disk"; }
        }
        public override string Platform
        {
            get { return "wp"; }
        }
        public override string Uuid
        {
            // The device id is fetched again on every read; it is not cached.
            get { return SysHelpers.GetDeviceId(); }
        }
        /// <summary>
        /// This property is not an override, and it always returns null.
        /// </summary>
        public IEnumerable ExternalComponents
        {
            get { return null; }
        }

        public override string LicenseAgreementUri
        {
            get { return Lang.AgreementLink; }
        }

        /// <summary>
        /// A relative component URI that points into the Yandex.App.Information assembly. It is
        /// created once for each view model instance.
        /// </summary>
        private readonly Uri _appListUri = new Uri("/Yandex.App.Information;component/Views/AppListView.xaml",
                              UriKind.Relative);

        protected override void ApplicationsAction()
        {
            // Navigates through the application's root frame rather than through a page's
            // NavigationService.
            var frame = ((App)Application.Current).RootFrame;
            frame.Navigate(_appListUri);
        }
    }
}
