/*
 * Backs a settings page that shows account storage usage, cache and offline-storage sizes, and
 * switches for auto-upload, running under the lock screen and idle auto-lock, plus commands to log
 * out and to clear data. The constructor reads the current state into the switch properties while
 * _loaded is still false, so their setters only store and notify. Once _loaded is true, a user
 * toggle writes to ApplicationData.Current.LocalSettings or the phone idle mode. Disk space is
 * refreshed asynchronously through AlriRia.GetSpace, whose SpaceCallback recomputes the sizes on
 * the UI dispatcher. Offline clearing opens a box whose two buttons run commands that either
 * navigate back to pick items or delete all of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Windows.Storage;
using Yandex.Disk.Elements;
using Yandex.Disk.Utils;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;
using Yandex.Metrica;
using WebDav;
using ActionCommand = Yandex.MVVM.RelayCommand;

namespace Yandex.Disk.ViewModels
{
    public class SettingsViewModel : Notify
    {
        /// <summary>
        /// Set to false when logout starts and never set back to true here, since the page is
        /// navigated away from afterwards.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// Set only as the constructor's last step; every _Checked/_Unchecked handler tests it, so
        /// assigning switches during construction saves nothing and shows no message.
        /// </summary>
        private readonly bool _loaded;
        private string _buttonClearCache = Lang.ChacheClear;
        private string _buttonClearOffline = Lang.OfflineClear;
        private bool _buttonClearCacheIsEnabled;
        private bool _buttonClearOfflineIsEnabled;
        private bool _toggleSwitchAutoLock;
        private bool _toggleSwitchAutoUpNetwork;
        private bool _toggleSwitchAutoUpNetworkIsEnabled;
        /// <summary>
        /// Plain field with no change notification; true while ClearCache runs and during the first
        /// half of OfflineClearAll.
        /// </summary>
        public bool IsWorking = false;
        private bool _toggleSwitchOffline;
        private bool _toggleSwitchOfflineNetwork;
        private bool _toggleSwitchAutoUploader;
        private bool _toggleSwitchLockScreen;
        private bool _isEnabled = true;
        /// <summary>
        /// Kept so OfflineClearAll can dismiss the box that ClearOffline opened; null until
        /// ClearOffline has run once.
        /// </summary>
        private CustomMessageBox _messageBoxOffline;

        public SettingsViewModel()
        {
            UserLogin = AppData.username;
            UpdateData();
            buttonExitCommand = new ActionCommand(Exit);
            buttonClearCacheCommand = new ActionCommand(ClearCache);
            buttonClearOfflineCommand = new ActionCommand(ClearOffline);
            buttonOfflineClearDeleteCommand = new ActionCommand(OfflineClearAll);
            buttonOfflineClearSelectCommand = new ActionCommand(OfflineClearSelect);

            // The switch is on when the phone may lock itself while the user is idle.
            toggleSwitchAutoLock = PhoneApplicationService.Current.UserIdleDetectionMode == IdleDetectionMode.Enabled;
            // On first run the key is absent and the switch stays false; the cast expects a bool
            // stored by the lock-screen handlers.
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("LockScreenCanWorking"))
                toggleSwitchLockScreen = (bool) ApplicationData.Current.LocalSettings.Values["LockScreenCanWorking"];
            // The network option is enabled only while the uploader is on. Setting the switch to
            // true does nothing else yet, because _loaded is still false.
            if (AutoUploader.IsEnabled)
            {
                bool value = true;
                AutoUploader.IsEnabled = value;
                // The setter calls toggleSwitchAutoUp_Checked, which does nothing before _loaded,
                // so the network switch is enabled explicitly on the next line.
                toggleSwitchAutoUploader = value;
                toggleSwitchAutoUpNetworkIsEnabled = true;
            }
            else
                toggleSwitchAutoUpNetworkIsEnabled = false;
            toggleSwitchAutoUpNetwork = AutoUploader.AnyNetwork;

            toggleSwitchOffline = OfflineDownloader.IsEnabled;
            toggleSwitchOfflineNetwork = OfflineDownloader.AnyNetwork;

            // When this is false, the sizes stay as UpdateData read them from NetStorage.
            if (WebDavData.CanWork)
                AlriRia.GetSpace(SpaceCallback);

            UpdateCacheInfo();
            UpdateOfflineInfo();

            // If a clear is already running when the page opens, the offline button stays disabled
            // until ClearFinished fires and UpdateOfflineInfo refreshes it.
            if (OfflineStorage.IsCleaning)
            {
                EventHandler handler = (s, e) => UpdateOfflineInfo();
                OfflineStorage.ClearFinished += handler;
            }

            _loaded = true;
        }
        public string UserLogin { get; set; }
        public string SizeInfo { get; set; }
        /// <summary>
        /// Used plus available bytes; see UpdateData.
        /// </summary>
        public long MaxSize { get; set; }
        public long CurrentSize { get; set; }
        public ICommand buttonExitCommand { get; private set; }
        public ICommand buttonClearCacheCommand { get; private set; }
        public ICommand buttonClearOfflineCommand { get; private set; }
        public ICommand buttonOfflineClearDeleteCommand { get; private set; }

        public ICommand buttonOfflineClearSelectCommand { get; private set; }

        public bool buttonClearCacheIsEnabled
        {
            get { return _buttonClearCacheIsEnabled; }
            set
            {
                _buttonClearCacheIsEnabled = value;
                NotifyPropertyChanged("buttonClearCacheIsEnabled");
            }
        }
        public string buttonClearCache
        {
            get { return _buttonClearCache; }
            set
            {
                _buttonClearCache = value;
                NotifyPropertyChanged("buttonClearCache");
            }
        }

        public bool buttonClearOfflineIsEnabled
        {
            get { return _buttonClearOfflineIsEnabled; }
            set
            {
                _buttonClearOfflineIsEnabled = value;
                NotifyPropertyChanged("buttonClearOfflineIsEnabled");
            }
        }
        public string buttonClearOffline
        {
            get { return _buttonClearOffline; }
            set
            {
                _buttonClearOffline = value;
                NotifyPropertyChanged("buttonClearOffline");
            }
        }

        public bool toggleSwitchOffline
        {
            get { return _toggleSwitchOffline; }
            set
            {
                _toggleSwitchOffline = value;
                NotifyPropertyChanged("toggleSwitchOffline");
            }
        }
        public bool toggleSwitchOfflineNetwork
        {
            get { return _toggleSwitchOfflineNetwork; }
            set
            {
                _toggleSwitchOfflineNetwork = value;
                NotifyPropertyChanged("toggleSwitchOfflineNetwork");
            }
        }

        public bool toggleSwitchAutoUpNetwork
        {
            get { return _toggleSwitchAutoUpNetwork; }
            set
            {
                _toggleSwitchAutoUpNetwork = value;
                NotifyPropertyChanged("toggleSwitchAutoUpNetwork");
            }
        }

        public bool toggleSwitchAutoUpNetworkIsEnabled
        {
            get { return _toggleSwitchAutoUpNetworkIsEnabled; }
            set
            {
                _toggleSwitchAutoUpNetworkIsEnabled = value;
                NotifyPropertyChanged("toggleSwitchAutoUpNetworkIsEnabled");
            }
        }
        /// <summary>
        /// Toggling only enables or disables the network switch here; the chosen values reach
        /// AutoUploader.WriteToServer when the user logs out.
        /// </summary>
        public bool toggleSwitchAutoUploader
        {
            get { return _toggleSwitchAutoUploader; }
            set
            {
                _toggleSwitchAutoUploader = value;
                if (_toggleSwitchAutoUploader)
                    toggleSwitchAutoUp_Checked();
                else
                    toggleSwitchAutoUp_Unchecked();
                NotifyPropertyChanged("toggleSwitchAutoUploader");
            }
        }
        /// <summary>
        /// True means the app may keep running under the lock screen; the value is saved under
        /// "LockScreenCanWorking" and read back by the constructor.
        /// </summary>
        public bool toggleSwitchLockScreen
        {
            get { return _toggleSwitchLockScreen; }
            set
            {
                _toggleSwitchLockScreen = value;
                if (_toggleSwitchLockScreen)
                    toggleSwitchLockScreen_Checked();
                else
                    toggleSwitchLockScreen_Unchecked();
                NotifyPropertyChanged("toggleSwitchLockScreen");
            }
        }

        public bool toggleSwitchAutoLock
        {
            get { return _toggleSwitchAutoLock; }
            set
            {
                _toggleSwitchAutoLock = value;
                if (value)
                    toggleSwitchAutoLock_Checked();
                else
                    toggleSwitchAutoLock_Unchecked();
                NotifyPropertyChanged("toggleSwitchAutoLock");
            }
        }

        private void toggleSwitchAutoUp_Checked()
        {
            if (_loaded)
            {
                toggleSwitchAutoUpNetworkIsEnabled = true;
            }
        }

        private void toggleSwitchAutoUp_Unchecked()
        {
            if (_loaded)
            {
                toggleSwitchAutoUpNetworkIsEnabled = false;
            }
        }

        private void toggleSwitchLockScreen_Checked()
        {
            if (_loaded)
            {
                // ShowInfo then compares the saved choice with the running app's idle mode.
                ApplicationData.Current.LocalSettings.Values["LockScreenCanWorking"] = true;
                ShowInfo();
            }
        }

        private void toggleSwitchLockScreen_Unchecked()
        {
            if (_loaded)
            {
                ApplicationData.Current.LocalSettings.Values["LockScreenCanWorking"] = false;
                ShowInfo();
            }
        }

        private void toggleSwitchAutoLock_Checked()
        {
            if (_loaded)
            {
                // Applies to the running phone session at once and is also saved under
                // "AutoLockScreen".
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
                ApplicationData.Current.LocalSettings.Values["AutoLockScreen"] = true;
            }
        }
        private void toggleSwitchAutoLock_Unchecked()
        {
            if (_loaded)
            {
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
                ApplicationData.Current.LocalSettings.Values["AutoLockScreen"] = false;
            }
        }
        /// <summary>
        /// The button is disabled while OfflineStorage is cleaning, and the label becomes "text
        /// (size)". If the size query throws, the exception is swallowed and the previous label
        /// stays.
        /// </summary>
        public async void UpdateOfflineInfo()
        {
            try
            {
                buttonClearOfflineIsEnabled = !OfflineStorage.IsCleaning;
                var size = await OfflineDB.GetOfflineItemsSize();
                var sizeString = LocalFile.BytesInString(size);
                this.buttonClearOffline = string.Format("{0} ({1})", Lang.OfflineClear, sizeString);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The button is disabled while the size is measured; if Temp.Size throws, it stays
        /// disabled and the old label remains.
        /// </summary>
        public async void UpdateCacheInfo()
        {
            try
            {
                buttonClearCacheIsEnabled = false;
                var size = await Temp.Size();
                buttonClearCacheIsEnabled = true;
                var sizeString = LocalFile.BytesInString((long)size);
                this.buttonClearCache = string.Format("{0} ({1})", Lang.ChacheClear, sizeString);
            }
            catch (Exception)
            {
            }
        }

        private void UpdateData()
        {
            
            // Available is treated as 0 when it is -1. For example, Used 3 GB and Available 7 GB
            // give CurrentSize 3 GB and MaxSize 10 GB, and with -1 MaxSize equals Used.
            long available = NetStorage.Available;
            if (available == -1)
                available = 0;
            CurrentSize = NetStorage.Used;
            MaxSize = available + NetStorage.Used;
            // The text uses NetStorage.Limit, not MaxSize, so it can show a different total than
            // MaxSize when Limit is not Used plus Available.
            SizeInfo = LocalFile.BytesInString(NetStorage.Used) + " " + 
                       Lang.Of + " " + LocalFile.BytesInString(NetStorage.Limit);
        }

        /// <summary>
        /// The result may arrive off the UI thread, so the work is queued on the dispatcher. On
        /// failure the sizes are not updated, but the progress indicator is still stopped.
        /// </summary>
        public void SpaceCallback(NetResult nr)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (nr.Succeeded)
                    {
                        UpdateData();
                        NetStorage.Save();
                    }

                    Progress.StopProgress(true);
                });
        }

        private void Exit()
        {
            var result = Info.MessageBoxTwoButtons(Lang.Exit2, Lang.Cancel, Lang.Ok, Lang.ExitInfo);
            // The handler runs once the box is dismissed; only the right-button result logs out.
            result.Dismissed += async (s1, e1) =>
            {
                switch (e1.Result)
                {
                    case CustomMessageBoxResult.RightButton:
                        IsEnabled = false;
                        // Steps run in order; if one throws, the rest are skipped, but the finally
                        // block still logs out and returns to MainPage.
                        try
                        {
                            Progress.StartProgress();
                            // The current auto-upload and network switch values are sent before
                            // the session ends.
                            AutoUploader.WriteToServer(toggleSwitchAutoUploader, toggleSwitchAutoUpNetwork);
                            await OfflineDownloader.Cancel();
                            await Cache.Clear();
                            await App.Push.Unsubscribe();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            Sys.Logout();
                            App.CurrentPage.NavigationService.Navigate(new Uri("/MainPage.xaml",UriKind.Relative));
                        }
                        break;
                }
                // Reset for every result, including cancel.
                Info.CurrentMessageBox = null;
            };
            result.Show();
        }

        /// <summary>
        /// Steps run strictly in order: disable the button, clear Temp, maybe empty the transfer
        /// folder, call Temp.Init, report done, then re-enable the button and re-measure.
        /// </summary>
        private async void ClearCache()
        {
            YandexMetrica.ReportEvent("drop_cache");
            Progress.StartProgress();

            buttonClearCacheIsEnabled = false;
            IsWorking = true;

            await Temp.Clear();

            // The transfer folder is emptied only when both the uploader and recursive download
            // report Abort; otherwise its files are left in place.
            if (StorageItemsUploader.Abort && RecursiveDownload.Abort)
                await LocalStorage.DeleteFolderFiles(
                    System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, AppData.TransferDir));

            Temp.Init();

            Info.MessageBoxOk(Lang.Done);
            Progress.StopProgress(true);
            IsWorking = false;

            buttonClearCacheIsEnabled = true;
            UpdateCacheInfo();
        }

        /// <summary>
        /// The lock-screen switch on corresponds to ApplicationIdleDetectionMode Disabled. Switch
        /// off with mode Disabled, or switch on with mode Enabled, means the running app differs
        /// from the saved choice. The user is then told the change applies after a restart, and the
        /// flag is set. Toggling back to match the current mode clears the flag.
        /// </summary>
        private void ShowInfo()
        {
            if ((!toggleSwitchLockScreen && PhoneApplicationService.Current.ApplicationIdleDetectionMode == IdleDetectionMode.Disabled)
                ||
                (toggleSwitchLockScreen && PhoneApplicationService.Current.ApplicationIdleDetectionMode == IdleDetectionMode.Enabled))
            {
                Info.MessageBoxOk(Lang.ChAfterRestart);
                App.IsChangedLockScreenWorking = true;
            }
            else
            {
                App.IsChangedLockScreenWorking = false;
            }
        }

        /// <summary>
        /// Builds the box content in code: a StackPanel with a "select" button and a "delete all"
        /// button bound to the two offline commands.
        /// </summary>
        private void ClearOffline()
        {
            var sp = new StackPanel();
            var offlineClearSelect = new Button
            {
                Command = buttonOfflineClearSelectCommand,
                Content = Lang.OfflineClearInfoButtontSelect
            };
            var offlineClearDelete = new Button
            {
                Command = buttonOfflineClearDeleteCommand,
                Content = Lang.OfflineClearInfoButtontDelete
            };
            sp.Children.Add(offlineClearSelect);
            sp.Children.Add(offlineClearDelete);
            _messageBoxOffline = new CustomMessageBox
            {
                Caption = Lang.OfflineClearInfo,
                Content = sp,
            };
            _messageBoxOffline.Show();
        }

        /// <summary>
        /// When there is no page to go back to, nothing happens and the box stays open; otherwise
        /// App.NeedCheckOfflineItems is set before going back.
        /// </summary>
        private void OfflineClearSelect()
        {
            if (App.CurrentPage.NavigationService.CanGoBack)
            {
                App.NeedCheckOfflineItems = true;
                App.CurrentPage.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// The box is dismissed and the offline button disabled first. The downloader and updater
        /// queues are then flushed before AllToUnknown collects the items to delete. IsWorking is
        /// reset before the items themselves are cleared.
        /// </summary>
        private async void OfflineClearAll()
        {
            Statistic.SendEvent("settings_offline_clean_press_all");
            buttonClearOfflineIsEnabled = false;
            App.NeedUpdateOfflineItems = true;
            if (_messageBoxOffline != null)
                _messageBoxOffline.Dismiss();
            Progress.StartProgress();
            IsWorking = true;

            OfflineDownloader.Flush();
            OfflineUpdater.Flush();

            var itemsForDelete = await OfflineStorage.AllToUnknown();

            IsWorking = false;
            await OfflineStorage.ClearItems(itemsForDelete);
            // Clears offline information held in NetCollection for its current folder after the
            // stored items are removed.
            NetCollection.ClearOfflineInfoAbout(NetCollection.Folder);

            Progress.StopProgress(false);
            // Re-reads the offline size for the button label; the button is enabled again only if
            // OfflineStorage is no longer cleaning.
            UpdateOfflineInfo();
        }
    }
}
