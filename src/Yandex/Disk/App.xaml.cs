/*
 * Sets up the application's frame, navigation and lifecycle handling. The constructor loads stored
 * settings and builds RootFrame, then hooks the navigation and obscure events, and the root visual
 * is attached on the first completed navigation. The launch, activation, deactivation and closing
 * handlers start, pause, resume or cancel the upload, download and sync helpers and call their
 * Save methods. Static fields hold the chosen icon folders, the lock state and a shared
 * OfflineViewModel. A Reset navigation marks a relaunch, and the next navigation is cancelled and
 * turned into toast events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Windows.Storage;
using WebDav;
using Yandex.Disk.Elements;
using Yandex.Disk.ViewModels;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;
using Yandex.Phone.Controls;
using FlurryWP8SDK;
using Yandex.App.Information;
using Yandex.App.Information.ViewModels;
using Yandex.Disk.Utils;
using Yandex.Metrica;
using Yandex.Promolib;

namespace Yandex.Disk
{
    public partial class App : Application
    {
        public static string IconsDir = "../Assets/Images/small/";
        public static string IconsBlockDir = "../Assets/Images/small_1.5/";
        public static string IconsProgressDir = "../Assets/Images/small/";
        public static string AppbarImgDir = "/Assets/Images/appbar/";



        /// <summary>
        /// Obscured sets this only when the lock screen covers the app, and Unobscured clears it
        /// and then raises Unlocked. Other obscuring, such as an incoming call, leaves it false, so
        /// Unlocked fires only after an actual lock.
        /// </summary>
        public static bool IsLocked = false;
        public static bool IsChangedLockScreenWorking = false;
        public static bool NeedCheckOfflineItems = false;
        public static bool NeedUpdateOfflineItems = false;
        public static int CountOfLoadingItems = 40;
        public static long ImageMaxSize = 41943040;
        public static event UnlockedEventHandler Unlocked;
        public delegate void UnlockedEventHandler();
        /// <summary>
        /// Replaced by a new OfflineViewModel each time InitServices runs.
        /// </summary>
        public static OfflineViewModel ovm;

        /// <summary>
        /// Set in RootFrameOnNavigated when a navigation has mode Reset, then read and cleared by
        /// RootFrame_Navigating on the next navigation.
        /// </summary>
        private bool _wasRelaunched = false;
        private bool _phoneApplicationInitialized = false;

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // Hooked before anything else so that errors during initialization also reach the
            // handler.
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
            // These subscriptions must follow InitializePhoneApplication, because that method
            // creates RootFrame.
            RootFrame.Navigated += RootFrameOnNavigated;
            RootFrame.Obscured += Obscured;
            RootFrame.Unobscured += Unobscured;
            RootFrame.Navigating += RootFrame_Navigating;
            // Idle detection is enabled only when AutoLockScreen is stored as true. A missing key
            // disables it, just as a stored false does.
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("AutoLockScreen"))
                Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = (bool)ApplicationData.Current.LocalSettings.Values["AutoLockScreen"]
                    ? Microsoft.Phone.Shell.IdleDetectionMode.Enabled
                    : Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
            else
                Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }
        }
        
        public static Microsoft.Phone.Controls.PhoneApplicationPage CurrentPage 
        { 
            get 
            {
                // Yields null while the frame has no content or its content is not a
                // PhoneApplicationPage.
                return (Application.Current as App).RootFrame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            }
        }
        public static event ToastNavigationEventHandler toastNavigation;
        public delegate void ToastNavigationEventHandler(string key, string msg);

        private void RootFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            var uri = e.Uri.ToString();

            
            // After a Reset navigation, the next cancelable navigation is cancelled so the
            // restored page stays shown. A share launch containing Action=ShareContent is the
            // exception.
            if (_wasRelaunched && e.IsCancelable && !uri.Contains("Action=ShareContent"))
            {
                e.Cancel = true;
                if (toastNavigation != null)
                {
                    string folder;
                    // Toast URIs carry their value after the last '=', so
                    // "/Main.xaml?ErrSpaceForFolder=Photos" gives ("ErrSpaceForFolder", "Photos").
                    // A value that itself contains '=' arrives cut at its last '='. Any other URI
                    // is cancelled without raising an event.
                    if (uri.Contains("?ErrSpaceForFolder="))
                    {
                        folder = uri.Substring(uri.LastIndexOf("=") + 1);
                        toastNavigation("ErrSpaceForFolder", folder);
                    }
                    else if (uri.Contains("?ErrSpaceForItem="))
                    {
                        folder = uri.Substring(uri.LastIndexOf("=") + 1);
                        toastNavigation("ErrSpaceForItem", folder);
                    }
                }
            }
            // Cleared on every navigation, so only the first one after a Reset is intercepted.
            _wasRelaunched = false;
        }

        public static void ImgInit()
        {
            // True when the light theme's visibility resource is Visible, so the black icon sets
            // are chosen for the light background.
            var isBlackTheme = ((Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] == Visibility.Visible);
            // Without this branch, IconsBlockDir and IconsProgressDir keep their initial values.
            if (isBlackTheme)
            {
                IconsBlockDir = @"../Assets/Images/small_black_1.5/";
                IconsProgressDir = @"../Assets/Images/small_black/";
            }

            // WVGA uses the base folders and keeps the default AppbarImgDir. WXGA uses the 1.6
            // sets, and any other resolution uses the 1.5 sets.
            if (ResolutionHelper.CurrentResolution == Resolutions.WVGA)
            {
                if(isBlackTheme)IconsDir = @"../Assets/Images/small_black/";
                else IconsDir = @"../Assets/Images/small/";
            }
            else if (ResolutionHelper.CurrentResolution == Resolutions.WXGA)
            {
                if(isBlackTheme)IconsDir = @"../Assets/Images/small_black_1.6/";
                else IconsDir = @"../Assets/Images/small_1.6/";
                AppbarImgDir = "/Assets/Images/appbar_1.6/";
            }
            else
            {
                if(isBlackTheme)IconsDir = @"../Assets/Images/small_black_1.5/";
                else IconsDir = @"../Assets/Images/small_1.5/";
                AppbarImgDir = "/Assets/Images/appbar_1.5/";
            }
            // Derived from IconsDir, so it must be set after the folder is chosen. For WXGA with
            // the light theme it becomes "../Assets/Images/small_black_1.6/share_sign.png".
            NetFile.ImageSign = IconsDir + "share_sign.png";
        }


        private void RootFrameOnNavigated(object sender, NavigationEventArgs navigationEventArgs)
        {
            // Assigned on every navigation, not only on resets, so any non-Reset navigation clears
            // a pending relaunch.
            _wasRelaunched = navigationEventArgs.NavigationMode == NavigationMode.Reset;

            // View models are created only on New or Forward navigation, so going back to the
            // About or AppList page keeps its existing DataContext.
            if (navigationEventArgs.NavigationMode == NavigationMode.New
                || navigationEventArgs.NavigationMode == NavigationMode.Forward)
            {
                var page = RootFrame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
                if (page == null) return;
                if (navigationEventArgs.Uri.ToString().Contains("AboutView.xaml"))
                {
                    page.DataContext = new AboutViewModel();
                }

                else if (navigationEventArgs.Uri.ToString().Contains("AppListView.xaml"))
                {
                    // AppListViewModel gets its own fresh AboutViewModel, not the one used by the
                    // About page.
                    page.DataContext = new AppListViewModel(new AboutViewModel());
                }
            }
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // An exception ends the remaining steps silently and is not rethrown, so the steps
            // after a failing one are skipped.
            try
            {
                // RootFrame_NavigationFailed reads this flag to swallow navigation errors while
                // the app is in the background.
                AppData.IsDeactivated = true;
                // When a folder download is still running, its root path is stored under
                // DownloadFolderProcessing.
                if (!RecursiveDownload.Abort&&RecursiveDownload.Current != null)
                {
                    ApplicationData.Current.LocalSettings.Values["DownloadFolderProcessing"] = RecursiveDownload.RootPath;
                }
                AutoUploader.Pause();
                OfflineDownloader.Flush();
                OfflineUpdater.Flush();
                AlriRia.AbortGetList();
                StorageItemsUploader.Pause();
                RecursiveDownload.Pause();
                NetCollection.Save();
                AutoUploader.Save();
                YandexMetrica.SendEventsBuffer();
            }
            catch (Exception Exception)
            {

            }
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            try
            {
                // The saving steps are guarded so a failure here does not stop the cancellations
                // below, which run outside the try.
                Api.EndSession();
                YandexMetrica.ReportExit();
                NetCollection.Save();
                AutoUploader.Save();
            }
            catch (Exception Exception)
            {

            }
            RecursiveDownload.Cancel();
            StorageItemsUploader.Cancel();
            FreeBackgroundService();
        }

        private void FreeBackgroundService()
        {
            // Removes every background transfer request registered with the system. It is called
            // on closing and again on launch, so requests left over from earlier sessions are
            // cleared.
            foreach (var request in Microsoft.Phone.BackgroundTransfer.BackgroundTransferService.Requests)
            {
                Microsoft.Phone.BackgroundTransfer.BackgroundTransferService.Remove(request);
            }
        }

        // Код, выполняемый при повторной активации приложения
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            AppData.IsDeactivated = false;
            // When the instance was not preserved and WebDavData.CanWork is false, static state
            // was lost. Icons, token, storage and services are then set up again, as on launch.
            if (!e.IsApplicationInstancePreserved&&!WebDavData.CanWork)
            {
                ImgInit();
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("atoken"))
                {
                    AppData.access_token = (string) ApplicationData.Current.LocalSettings.Values["atoken"];
                    AppData.username = (string)ApplicationData.Current.LocalSettings.Values["username"];
                }
                NetStorage.Load();
                InitServices();
            }
            else
            {
                // When the instance survived, the auto uploader restarts only if both the item
                // uploader and the recursive download are aborted and no folder or file picker is
                // open.
                if (StorageItemsUploader.Abort && RecursiveDownload.Abort && !PhoneSaver.IsFolderPickerIsWorking && !AppData.IsFilePickerWorking)
                    AutoUploader.Restart();
            }
            // Runs after either branch: with WebDavData.CanWork the collection is loaded and the
            // paused uploader and download are resumed.
            if (WebDavData.CanWork)
            {
                NetCollection.Load();
                StorageItemsUploader.Resume();
                RecursiveDownload.Resume();
            }
        }
        // Код, выполняемый при запуске приложения
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // The content's actual width is taken as the thumbnail width.
            AppData.thumbWidth = Application.Current.Host.Content.ActualWidth;
            InitServices();
            // A stored LockScreenCanWorking of true disables application idle detection, and false
            // enables it. A missing key, or IsChangedLockScreenWorking being true, leaves the mode
            // untouched.
            if (IsChangedLockScreenWorking == false)
            {
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("LockScreenCanWorking"))
                {
                    if ((bool)ApplicationData.Current.LocalSettings.Values["LockScreenCanWorking"]==true)
                        Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
                    else
                    Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Enabled;}
            }
            // Clears background transfer requests from a previous session before storage is
            // loaded.
            FreeBackgroundService();
            NetStorage.Load();
            // The version and device id are rewritten on every launch.
            ApplicationData.Current.LocalSettings.Values["AppVersion"] = SysHelpers.Version;
            ApplicationData.Current.LocalSettings.Values["DeviceId"] = SysHelpers.GetDeviceId();
            AppData.IsDeactivated = false;
        }
        
        private void Unobscured(object sender, EventArgs e)
        {
            if (IsLocked)
            {
                IsLocked = false;
                if (Unlocked != null)
                    Unlocked();  
            }
        }

        private void Obscured(object sender, ObscuredEventArgs e)
        {
            if (e.IsLocked && IsLocked == false)
                IsLocked = true;
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }
        
        // Обработка ошибок при переходе
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Errors are swallowed while the app is deactivated, or when the exception's exact
            // type is InvalidOperationException. A derived exception type does not match this
            // check.
            if (AppData.IsDeactivated || e.Exception.GetType() == typeof(InvalidOperationException))
            {
                e.Handled = true;
                return;
            }
            var page = RootFrame.Content as Microsoft.Phone.Controls.PhoneApplicationPage;
            // Otherwise the frame goes back one page when it can. When it cannot, the failure
            // stays unhandled.
            if (page.NavigationService.CanGoBack)
            {
                page.NavigationService.GoBack();
                e.Handled = true;
            }
            if (Debugger.IsAttached)
            {
                // Сбой при переходе к новой странице. 
                // Можно исследовать исключение, проверив значение параметра e.Exception.
                Debugger.Break();
            }
        }

        #region Инициализация приложения
        /// <summary>
        /// Called from Application_Launching, and from Application_Activated after a non-preserved
        /// reactivation. Each call creates a new PushService and OfflineViewModel.
        /// </summary>
        private void InitServices()
        {
            AdPromoter.SetConfiguration(new Yandex.Promolib.Configuration(SysHelpers.UUID));
            Yandex.Disk.Utils.Statistic.Init();
            Yandex.Disk.WP.Storage.Cache.Init();
            AutoUploader.Load();
            Push = new PushService();
            // A "diff" push tells that offline items changed on the server, so they are synced.
            Push.NeedSyncOfflineEventHandler = () => OfflineUpdater.Sync();
            ovm = new OfflineViewModel();
        }

        /// <summary>
        /// Runs from the constructor through InitializePhoneApplication, before RootFrame exists,
        /// so it only sets static state.
        /// </summary>
        private void LoadBaseSettings()
        {
             ImgInit();
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("atoken"))
            {
                AppData.access_token = (string)ApplicationData.Current.LocalSettings.Values["atoken"];
                AppData.username = (string)ApplicationData.Current.LocalSettings.Values["username"];
            }
            // The list cache is restored from the isolated storage entry ListCache15 when that key
            // exists.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ListCache15"))
                NetCollection.Cache = (Dictionary<string, Elements.CacheItem>)IsolatedStorageSettings.ApplicationSettings["ListCache15"];
        }

        private void InitializePhoneApplication()
        {
            // Guards against building a second frame if this is called again.
            if (_phoneApplicationInitialized)
                return;
            LoadBaseSettings();
                        
            RootFrame = new PhoneApplicationFrame();
            // The root visual is assigned only after the first navigation completes, so the splash
            // screen stays until the first page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            RootFrame.UriMapper = new CustomUriMapper();

            _phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribed after the first run so that later navigations don't reassign the root
            // visual.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
}
}
