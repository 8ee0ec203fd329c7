/*
 * Runs a two-step wizard for automatic photo upload. The constructor reads the stored
 * autouploadConnection value from the phone application state and uses it to pick a page, which
 * sets the texts and binds the two button commands. With no value or "off", the first page lets
 * the user enable upload (Wi-Fi only or any network) or postpone it. Otherwise the second page
 * lets the user upload all photos or only new ones, or turn upload off. Each handler may change
 * the setting through AutoUploadClient and always ends by navigating to Disk.xaml through
 * GoToDisk.
 */
using Microsoft.Phone.Shell;
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.IO;
using Yandex.Disk.WP.Portable.Lang;
using WebDav;
using ActionCommand = Yandex.MVVM.RelayCommand;

namespace Yandex.Disk.ViewModels
{
    public class PhotoWizzadViewModel : Notify
    {
        /// <summary>
        /// These hold the first-page texts. Because they are readonly, only the constructor can
        /// swap them for the second-page texts.
        /// </summary>
        private readonly string _bt1_text = Lang.Enable;
        private readonly string _bt2_text = Lang.Late;
        private readonly string _rb1_text = Lang.WiFiOnly3;
        private readonly string _rb2_text = Lang.AnyNetwork;
        private readonly string _text = Lang.WizAutouploadInfo;

        /// <summary>
        /// The first radio option (Wi-Fi only, or All photos) starts selected.
        /// </summary>
        private bool _rb1_checked = true;
        private bool _isFree = true;

        private ICommand _button1Command;
        private ICommand _button2Command;
        private bool _rb2_checked;
        /// <summary>
        /// Finish sets this to false, and the setter raises a change notification for the view
        /// while the async handler runs.
        /// </summary>
        public bool IsFree
        {
            get
            {
                return _isFree;
            }
            set
            {
                _isFree = value;
                NotifyPropertyChanged("IsFree");
            }
        }


        public BitmapImage PromoImage
        {
            // Each read creates a new BitmapImage from a relative path under App.AppbarImgDir.
            get { return new BitmapImage(new Uri(App.AppbarImgDir + "promo.png", UriKind.Relative)); }
        }

        /// <summary>
        /// The handlers compare this stored connection mode with "off" and "any".
        /// </summary>
        public String autouploadConnection=String.Empty;

        public PhotoWizzadViewModel()
        {
        
            rb2_checked = false;
            if (PhoneApplicationService.Current.State.ContainsKey("autouploadConnection"))
            {
                autouploadConnection = (String)PhoneApplicationService.Current.State["autouploadConnection"];
            }
            // An empty value or "off" means upload is not configured, so the enable/later page is
            // shown.
            if (autouploadConnection == String.Empty || autouploadConnection == "" || autouploadConnection == "off" )
            {
                Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard1 Page");
                button1Command = new ActionCommand(EnableAutoUpload);
                button2Command = new ActionCommand(Later);
            }
            else
            {

                Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard2 Page");

                _text = Lang.WizPhotoSelect;
                _rb1_text = Lang.AllPhotos;
                _rb2_text = Lang.NewOnly;
                _bt1_text = Lang.Finish;
                _bt2_text = Lang.ShutOff;

                button1Command = new ActionCommand(SetupPhotoSettings);
                button2Command = new ActionCommand(DisableutoUpload);

            }
         
        }



        public ICommand button1Command
        {
            get { return _button1Command; }
            private set { _button1Command = value; }
        }

        public ICommand button2Command
        {
            get { return _button2Command; }
            private set { _button2Command = value; }
        }

  
        public string Text
        {
            get
            {
                return _text;
            }
        }

        public string rb1_text
        {
            get
            {
                return _rb1_text;
            }
        }

        public string rb2_text
        {
            get
            {
                return _rb2_text;
            }
        }

        public string bt1_text
        {
            get
            {
                return _bt1_text;
            }
        }

        public string bt2_text
        {
            get
            {
                return _bt2_text;
            }
        }

   
        /// <summary>
        /// Unlike IsFree, these setters raise no notification. The handlers read the value only
        /// when a button runs.
        /// </summary>
        public bool rb1_checked
        {
            get
            {
                return _rb1_checked;
            }
            set
            {
                _rb1_checked = value;
            }
        }

        public bool rb2_checked
        {
            get
            {
                return _rb2_checked;
            }
            set
            {
                _rb2_checked = value;
            }
        }

        /// <summary>
        /// The second-page Finish handler. It is async void, so the caller does not wait for it.
        /// Navigation happens before UpdateEnable runs.
        /// </summary>
        private async void SetupPhotoSettings() {

            Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard2 finish Button");
            IsFree = false;
            if (autouploadConnection == "off")
                AutoUploadClient.SetAutouploadSettings("wifi");
            // With New only, every photo already present is marked as uploaded first, so only
            // later shots are sent. All photos instead creates the photostream folder and opens
            // the disk with "&photo".
            if (rb2_checked)
            {
                await AutoUploader.AllCurrentToUploaded();
                GoToDisk();
            }
            else
            {
                AlriRia.CreateDefaultDirectory("photostream");
                GoToDisk("&photo");
            }
            // The uploader starts once the photos already taken are marked.
            AutoUploader.UpdateEnable(true, autouploadConnection == "any");
        }

        public void  DisableutoUpload()
        {
            Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard2 disable Button");
            AutoUploadClient.SetAutouploadSettings("off");
            GoToDisk();
        }

        private void EnableAutoUpload()
        {
            Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard1 enable Button");

            AlriRia.CreateDefaultDirectory("photostream");
            // With the default selection (rb1 checked, rb2 false), this stores "wifi" and calls
            // UpdateEnable(true, false).
            String autouploadSettings = rb2_checked ? "any" : "wifi";
            AutoUploadClient.SetAutouploadSettings(autouploadSettings);
            AutoUploader.UpdateEnable(true, rb2_checked);
            GoToDisk("&photo");
            
        }

        private void Later()
        {
            Yandex.Metrica.YandexMetrica.ReportEvent("PhotoWizzard1 later Button");
            GoToDisk();
        }

        private void GoToDisk(String param = "")
        {
            var page = ((App)App.Current).RootFrame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            // For example, param "&photo" gives "/Disk.xaml?cls&photo". The root frame content
            // must be a PhoneApplicationPage.
            page.NavigationService.Navigate(new Uri("/Disk.xaml?cls" + param, UriKind.Relative));
        }
    }
}
