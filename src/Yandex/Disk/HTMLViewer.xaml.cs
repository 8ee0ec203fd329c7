/*
 * Page that shows a local file in a web browser control, rendering HTML as markup and any other
 * content as encoded text. Query keys set read-only mode and the disk path, and the LocalFile
 * comes from application state under "HTMLViewerLocal". The page shares the static Progress
 * indicator, shows the file name in it and spins it while loading. Sharing opens a panel whose
 * three tap handlers pick a target index, then ShareLinks fetches a link and passes it on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WebDav;
using Windows.Storage;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk
{
    public partial class HTMLViewer : PhoneApplicationPage
    {
        private readonly ProgressIndicator _progress;
        private bool _isReadOnly;
        private int ShareSelected;

        public HTMLViewer()
        {
            InitializeComponent();
            // Using the shared static indicator lets Progress's quick messages appear on this
            // page's tray.
            _progress = Elements.Progress.Indicator;
            _progress.IsIndeterminate = true;
            SystemTray.SetProgressIndicator(this, _progress);

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = WP.Portable.Lang.Lang.Close;
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri(App.AppbarImgDir + "close.png", UriKind.Relative);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs args)
        {
            if (args.NavigationMode == NavigationMode.Back)
            {
                // Only leaving backwards resets, clearing leftover text and the spinner for the
                // previous page.
                Elements.Progress.Reset();
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back while the share panel is open closes the panel instead of leaving the page.
            if (Share.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    Share.Visibility = Visibility.Collapsed;
                    ApplicationBar.IsVisible = true; // Обратно показываем AppBar
                });
                e.Cancel = true;
            }
            base.OnBackKeyPress(e);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs args)
        {
            IDictionary<string, string> state = NavigationContext.QueryString;


            // Only the key's presence matters; its value is ignored.
            if (state.ContainsKey("readonly"))
            {
                _isReadOnly = true;
            }

            if (state.ContainsKey("dsk"))
            {
                _fromDiskPath = state["dsk"];
                // The share button appears only for a file with a disk path that is not read-only,
                // since ShareLinks needs _fromDiskPath.
                if (!_isReadOnly)
                {
                    var appbar = new ApplicationBarIconButton(new Uri(App.AppbarImgDir + "share.png", UriKind.Relative));
                    appbar.Click += appbar_share;
                    appbar.Text = WP.Portable.Lang.Lang.Share;
                    ApplicationBar.Buttons.Add(appbar);
                }
            }

            // The caller must put the LocalFile into state before navigating here.
            var localFile = (LocalFile)PhoneApplicationService.Current.State["HTMLViewerLocal"]; // Всегда здесь
            _fullPath = localFile.FullPath;
            _filename = localFile.Name;
            _path = localFile.Path;

            webBrowser1.Background = new SolidColorBrush(Colors.Black);
            _progress.IsIndeterminate = true;

            StorageFile file = await StorageFile.GetFileFromPathAsync(_fullPath);

            var buf = await FileIO.ReadBufferAsync(file);
            using (var reader = DataReader.FromBuffer(buf))
            {
                // The whole buffer is read at once and decoded as UTF-8.
                var data = new Byte[reader.UnconsumedBufferLength];
                reader.ReadBytes(data);
                string tdata = Encoding.UTF8.GetString(data, 0, data.Length);
                // A content type ending in "html", such as "text/html", renders as markup;
                // anything else is encoded so tags show literally, and pre keeps line breaks.
                string tdatat = file.ContentType.EndsWith("html") ? tdata : "<pre>" + System.Net.WebUtility.HtmlEncode(tdata) + "</pre>";
                webBrowser1.NavigateToString(tdatat);
            }

            // UpdateTitle also stores the name as OldIndicatorText, so quick messages restore it.
            UpdateTitle();
            // Clearing the query string means a later OnNavigatedTo on this instance finds no keys
            // and adds no second share button.
            state.Clear();

            base.OnNavigatedTo(args);
            Yandex.Metrica.YandexMetrica.ReportEvent("FileView Page");
        }

        private void appbar_share(object sender, EventArgs e)
        {
            // Offline, only a brief error is shown and the panel stays closed.
            if (!WP.Utils.NetHelpers.IsConnected())
            {
                Elements.Progress.QuickInformBack(WP.Portable.Lang.Lang.ErrConnection);
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                Share.Visibility = Visibility.Visible;
                ShareList.SelectedIndex = -1;
                ApplicationBar.IsVisible = false; // Убираем Bar, чтобы не двоилась кнопка закрыть
            });
        }

        private void HTMLClose(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void webBrowser1_LoadCompleted(object sender, NavigationEventArgs e)
        {
            _progress.IsIndeterminate = false;
        }

        private void UpdateTitle()
        {
            // With NameLength 35, a 40-character name shows as its first 35 characters plus "...".
            if (_filename.Length > NameLength)
                _progress.Text = _filename.Remove(NameLength) + "...";
            else _progress.Text = _filename;
            Elements.Progress.OldIndicatorText = _progress.Text;
        }

        private void Share1_tb_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The index 0, 1 or 2 chosen here is passed to FinishGetLinks.
            ShareSelected = 0;
            ShareLinks();
        }

        private void Share2_tb_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ShareSelected = 1;
            ShareLinks();
        }

        private void Share3_tb_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ShareSelected = 2;
            ShareLinks();
        }

        private async void ShareLinks()
        {
            Share.Visibility = Visibility.Collapsed;
            Dispatcher.BeginInvoke(() =>
            {
                ApplicationBar.IsVisible = true; // Обратно показываем AppBar
            });
            _progress.IsIndeterminate = true;
            var s = await AlriRia.GetLink(_fromDiskPath, _filename, false);
            string link = s;
            // An empty link counts as failure; QuickInformBack then shows the error and stops the
            // spinner.
            if (link != string.Empty)
            {
                Utils.Nets.FinishGetLinks(ShareSelected, link);
            }
            else
            {
                Elements.Progress.QuickInformBack(WP.Portable.Lang.Lang.ErrLinkShare);
            }
            _progress.IsIndeterminate = false;
        }

        #region Fields

        private string _fromDiskPath = string.Empty;
        private string _fullPath = "";
        /// <summary>
        /// Maximum title characters before UpdateTitle cuts the name and adds "...".
        /// </summary>
        private int NameLength = 35;
        private string _filename = "";
        private string _path = "";

        #endregion Fields

    }
}
