/*
 * Settings page bound to a SettingsViewModel. It blocks Back while the view model reports work in
 * progress. When the user leaves by Back, it passes the toggle values to the auto uploader and the
 * offline downloader.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WebDav;
using Yandex.Disk.Elements;
using Yandex.Disk.Utils;
using Yandex.Disk.ViewModels;
using Yandex.Disk.WP.Portable;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.WP.Models;
using Yandex.Disk.WP.Portable.WP.ViewModels;
using Yandex.Disk.WP.WP.Models;
using Yandex.Disk.WP.WP.AlriRia;
using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Resources;

namespace Yandex.Disk.Views
{
	public partial class SettingsPage : PhoneApplicationPage
	{

		SettingsViewModel vm;


	    public SettingsPage()
		{
			InitializeComponent();

            // The page shares the app-wide progress indicator in its system tray.
            SystemTray.SetProgressIndicator(this, Yandex.Disk.Elements.Progress.Indicator);
			vm = new SettingsViewModel();
		    DataContext = vm;
		}

        private void PhoneApplicationPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            
        }


        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (vm.IsWorking)
            {
                // Cancelling keeps the page open, so the save in OnNavigatedFrom does not run
                // mid-operation; the user sees a wait message instead.
                e.Cancel = true;
                Yandex.Disk.Elements.Progress.QuickInformBack(Lang.ErrWait2, null);
            }

            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Settings are applied only on Back navigation, so leaving forward or to another app
            // does not push the toggle values.
            if (e.NavigationMode == NavigationMode.Back)
            {
                WebDav.AutoUploader.UpdateEnable(vm.toggleSwitchAutoUploader, vm.toggleSwitchAutoUpNetwork);
                Yandex.Disk.WP.AlriRia.OfflineDownloader.SaveSettings(vm.toggleSwitchOffline, vm.toggleSwitchOfflineNetwork);
            }

            base.OnNavigatedFrom(e);
        }
	}
}
