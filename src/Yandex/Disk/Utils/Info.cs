/*
 * Builds CustomMessageBox dialogs with different caption and button layouts and records the most
 * recently built box in a shared static field. Each box clears that field when it is dismissed.
 * Every builder except MessageBoxOk returns the box without showing it, so the caller must call
 * Show. MessageBoxOk builds and shows its box on the UI dispatcher. CheckLastDownUpTask looks for
 * stored markers of an interrupted folder download or upload, reports the folder in an OK box, and
 * then deletes the marker.
 */
using Windows.Storage;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Utils;

namespace Yandex.Disk.Utils
{
    class Info
    {

        /// <summary>
        /// Written by every builder in this class and set to null by the Dismissed handler of
        /// whichever box is dismissed.
        /// </summary>
        public static CustomMessageBox CurrentMessageBox;

        /// <summary>
        /// Sets a caption, a message and arbitrary content but no button text.
        /// </summary>
        public static CustomMessageBox MessageBoxContent(string caption, string msg, object content)
        {
           var cmb = new CustomMessageBox
            {
                Caption = caption,
                Message = msg,
                Content = content
            };

            cmb.Dismissed += (s1, e1) => { CurrentMessageBox = null; };
            CurrentMessageBox = cmb;
            return cmb;
        }



        public static CustomMessageBox MessageBox(string msg, string button)
        {
            var cmb = new CustomMessageBox
            {
                Message = msg,
                LeftButtonContent = button
            };
            cmb.Dismissed += (s1, e1) =>
            {
                CurrentMessageBox = null;
            };
            CurrentMessageBox = cmb;
            return cmb;
        }

        /// <summary>
        /// Puts the text in a ScrollViewer fixed at 380 pixels high so a long message scrolls
        /// instead of growing the dialog. This builder has no caption.
        /// </summary>
        public static CustomMessageBox MessageBoxOkScroll(string msg, string buttonText)
        {
            var sp = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Stretch };
            var sv = new ScrollViewer()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Height = 380
            };
            var tb1 = new TextBlock
            {
                Text = msg,
                TextWrapping = TextWrapping.Wrap
            };
            sv.Content = tb1;
            sp.Children.Add(sv);
            // Assigns the shared field directly and then attaches the handler to that field's box,
            // which is the box returned below.
            CurrentMessageBox = new CustomMessageBox
            {
                Content = sp,
                LeftButtonContent = buttonText
            };
            CurrentMessageBox.Dismissed += (s1, e1) =>
            {
                CurrentMessageBox = null;
            };
            return CurrentMessageBox;
        }

        public static CustomMessageBox MessageBox(string title, string msg, string button)
        {
            var cmb = new CustomMessageBox
            {
                Caption = title,
                Message = msg,
                LeftButtonContent = button
            };
            cmb.Dismissed += (s1, e1) => { CurrentMessageBox = null; };
            CurrentMessageBox = cmb;
            return cmb;
        }

        public static void MessageBoxOk(string msg)
        {
            // BeginInvoke queues the work to the UI thread, so this method can be called from any
            // thread. It returns before the box is built or shown.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                CurrentMessageBox = MessageBox(msg, Lang.Ok);
                CurrentMessageBox.Show();
            });
        }

        /// <summary>
        /// The first parameter becomes the caption, and msg defaults to an empty message. first is
        /// the left button and second is the right button.
        /// </summary>
        public static CustomMessageBox MessageBoxTwoButtons(string caption, string first, string second
            , string msg = "")
        {
            var cmb = new CustomMessageBox
            {
                Caption = caption,
                Message = msg,
                LeftButtonContent = first,
                RightButtonContent = second
            };
            cmb.Dismissed += (s1, e1) => { CurrentMessageBox = null; };
            CurrentMessageBox = cmb;
            return cmb;
        }

        public static CustomMessageBox MessageBoxOkCancel(string msg)
        {
            // The text is passed as the caption with an empty message, so
            // MessageBoxOkCancel("Delete?") shows "Delete?" as the caption, with Ok on the left
            // and Cancel on the right.
            return MessageBoxTwoButtons( msg, Lang.Ok, Lang.Cancel, "" );
        }

        public static CustomMessageBox MessageBoxYesNo(string msg)
        {
            return MessageBoxTwoButtons( msg, Lang.Yes, Lang.No, "" );
        }

        public static CustomMessageBox MessageBoxNoYes(string msg)
        {
            // Same as MessageBoxYesNo but with the buttons swapped, so No is on the left.
            return MessageBoxTwoButtons( msg, Lang.No, Lang.Yes, "" );
        }

        /// <summary>
        /// The download marker is checked first, so if both markers exist one call reports only the
        /// download. The upload marker stays stored until the next call.
        /// </summary>
        public static void  CheckLastDownUpTask()
        {
            string name,fullname;
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("DownloadFolderProcessing"))
            {
                name = (string) ApplicationData.Current.LocalSettings.Values["DownloadFolderProcessing"];
                name = PathHelpers.CorrectPathRead(name);
                // A folder path equal to "/" uses the root-specific text. Any other path is
                // inserted into the formatted text, so "/Photos" becomes
                // string.Format(Lang.AbortedDownInfo, "/Photos").
                if (name == "/") fullname= Lang.AbortedDownInfoRoot; else fullname= string.Format(Lang.AbortedDownInfo,name);
                MessageBoxOk(fullname);
                // The marker is removed right away, before the queued box appears; the message
                // text has already been built, so the box still shows it.
                ApplicationData.Current.LocalSettings.Values.Remove("DownloadFolderProcessing");
            }
            else if (ApplicationData.Current.LocalSettings.Values.ContainsKey("UploadFolderProcessing"))
            {
                name = (string) ApplicationData.Current.LocalSettings.Values["UploadFolderProcessing"];
                name = PathHelpers.CorrectPathRead(name);
                // Mirrors the download branch, using the upload texts and the
                // UploadFolderProcessing key.
                if (name == "/") fullname = Lang.AbortedUploadInfoRoot; else fullname= string.Format(Lang.AbortedUploadInfo,name);
                MessageBoxOk(fullname);
                ApplicationData.Current.LocalSettings.Values.Remove("UploadFolderProcessing");
            }
        }
    }
}
