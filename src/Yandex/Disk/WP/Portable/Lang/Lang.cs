/*
 * Holds the app's user-interface text as read-only static properties, each returning a fixed
 * English literal on every call. There is no translation lookup here, so changing a wording means
 * editing the literal in this class. Some strings hold a {0} placeholder or end in a separator, so
 * that callers can add a name, a list or a number after them.
 */
namespace Yandex.Disk.WP.Portable.Lang
{
    /// <summary>
    /// The app's UI strings, in English.
    /// </summary>
    public static class Lang
    {
        /// <summary>
        /// The {0} placeholder is filled by string.Format with the folder name; shown without
        /// formatting, the braces appear as they are. The Root variant below is for the case with
        /// no folder to name.
        /// </summary>
        public static string AbortedDownInfo { get { return "The download into the folder \"{0}\" was interrupted. Resume it?"; } }
        public static string AbortedDownInfoRoot { get { return "The download was interrupted. Resume it?"; } }
        /// <summary>
        /// Same pattern as AbortedDownInfo: one {0} argument for the folder, with a Root variant
        /// that takes none.
        /// </summary>
        public static string AbortedUploadInfo { get { return "The upload into the folder \"{0}\" was interrupted. Resume it?"; } }
        public static string AbortedUploadInfoRoot { get { return "The upload was interrupted. Resume it?"; } }
        public static string AgreementLink { get { return "License agreement"; } }
        public static string AllPhotos { get { return "All photos"; } }
        /// <summary>
        /// The trailing newline lets the caller append the items one per line; the single-item form
        /// below ends in a colon and a space instead, for one name on the same line.
        /// </summary>
        public static string AlreadyExists { get { return "These items already exist in the destination folder:\n"; } }
        public static string AlreadyExistsSingle { get { return "This item already exists in the destination folder: "; } }
        public static string AnyNetwork { get { return "Any network"; } }
        /// <summary>
        /// Returns the same text as Disk below; the two are separate properties, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public static string AppName { get { return "Disk"; } }
        public static string Cancel { get { return "Cancel"; } }
        public static string ChAfterRestart { get { return "The change takes effect after the app restarts."; } }
        public static string ChacheClear { get { return "Clear cache"; } }
        public static string Close { get { return "Close"; } }
        public static string DelFileConfirm { get { return "Delete this file?"; } }
        /// <summary>
        /// Unlike DelFileConfirm, this text says the folder's contents are deleted as well.
        /// </summary>
        public static string DelFolderConfirm { get { return "Delete this folder and everything in it?"; } }
        public static string DelItemsConfirm { get { return "Delete the selected items?"; } }
        /// <summary>
        /// Shares its opening sentence with MovePhotoFolderConfirm; only the verb of the question
        /// differs.
        /// </summary>
        public static string DelPhotoFolderConfirm { get { return "This folder receives photos uploaded automatically. Delete it anyway?"; } }
        public static string Disk { get { return "Disk"; } }
        public static string Done { get { return "Done"; } }
        public static string Enable { get { return "Enable"; } }
        /// <summary>
        /// Same text as ToastNoInternetConnection; CheckConnection in Nets shows this one in its
        /// toast when the phone is offline.
        /// </summary>
        public static string ErrConnection { get { return "No internet connection."; } }
        public static string ErrDirCreate { get { return "The folder could not be created."; } }
        public static string ErrDiskFreeSpace { get { return "There is not enough free space on the disk."; } }
        public static string ErrFilesDel { get { return "The items could not be deleted."; } }
        public static string ErrFilesDown { get { return "The files could not be downloaded."; } }
        public static string ErrFilesUpload { get { return "The files could not be uploaded."; } }
        public static string ErrImageGallerySave { get { return "The picture could not be saved to the phone."; } }
        public static string ErrLinkShare { get { return "The link could not be shared."; } }
        public static string ErrLocalFreeSpace { get { return "There is not enough free space on the phone."; } }
        public static string ErrLowBattery { get { return "The battery is low. The download will go on when the phone is charging."; } }
        public static string ErrName { get { return "The name contains characters that are not allowed."; } }
        public static string ErrOpen { get { return "The file could not be opened."; } }
        public static string ErrRename { get { return "The item could not be renamed."; } }
        /// <summary>
        /// Takes no argument, so no detail of the failed request reaches the user through this
        /// text.
        /// </summary>
        public static string ErrRequest { get { return "The request failed. Try again later."; } }
        public static string ErrSave { get { return "The file could not be saved."; } }
        public static string ErrSpace { get { return "Not enough space"; } }
        /// <summary>
        /// Identical to ErrSpaceSaveOffFolderToast; both exist, and each must be edited on its own
        /// if the wording changes.
        /// </summary>
        public static string ErrSpaceForFolderToast { get { return "Not enough space on the phone to keep the folder offline."; } }
        public static string ErrSpaceSaveOffFileToast { get { return "Not enough space on the phone to keep the file offline."; } }
        public static string ErrSpaceSaveOffFolderToast { get { return "Not enough space on the phone to keep the folder offline."; } }
        public static string ErrWait2 { get { return "Please wait until the current operation is finished."; } }
        public static string Exit2 { get { return "Sign out"; } }
        public static string ExitInfo { get { return "Sign out of your account? Offline files will be removed from the phone."; } }
        public static string FileExists { get { return "A file with this name already exists."; } }
        public static string FilesDownP { get { return "Downloading"; } }
        /// <summary>
        /// AutouploadProgressInfo.StartItem passes this as the label of each photo's upload
        /// progress.
        /// </summary>
        public static string FilesUpP { get { return "Uploading"; } }
        public static string Finish { get { return "Finish"; } }
        public static string FolderExists { get { return "A folder with this name already exists."; } }
        public static string Folders { get { return "Folders"; } }
        /// <summary>
        /// GB, KB and MB are bare unit labels with no number or space; the caller puts the size and
        /// the spacing around them.
        /// </summary>
        public static string GB { get { return "GB"; } }
        public static string KB { get { return "KB"; } }
        public static string Late { get { return "Later"; } }
        public static string MB { get { return "MB"; } }
        public static string MoveBackgroundInfo { get { return "Moving goes on in the background."; } }
        public static string MoveButton { get { return "Move here"; } }
        public static string MoveOfflineInfo { get { return "Offline copies of the moved items are moved too."; } }
        public static string MovePhotoFolderConfirm { get { return "This folder receives photos uploaded automatically. Move it anyway?"; } }
        public static string NewFolder { get { return "New folder"; } }
        public static string NewOnly { get { return "New photos only"; } }
        public static string No { get { return "No"; } }
        /// <summary>
        /// A bare word with no surrounding spaces; a caller joining two counts with it supplies the
        /// spacing.
        /// </summary>
        public static string Of { get { return "of"; } }
        public static string OfflineClear { get { return "Clear offline files"; } }
        public static string OfflineClearInfo { get { return "Remove all offline files from the phone?"; } }
        public static string OfflineClearInfoButtontDelete { get { return "Remove all"; } }
        public static string OfflineClearInfoButtontSelect { get { return "Select"; } }
        public static string Ok { get { return "OK"; } }
        public static string PopupFinishingMessage { get { return "The folder is already being made available offline."; } }
        public static string SevenDays { get { return "Last 7 days"; } }
        public static string Share { get { return "Share"; } }
        public static string ShutOff { get { return "Turn off"; } }
        public static string SuccDirCreate { get { return "The folder was created."; } }
        public static string SuccFilesDown { get { return "The files were downloaded."; } }
        public static string SuccFilesUpload { get { return "The files were uploaded."; } }
        /// <summary>
        /// SuccRename, like the other Succ and Err strings, is a whole sentence ending in a full
        /// stop, fit to show alone in a toast.
        /// </summary>
        public static string SuccRename { get { return "The item was renamed."; } }
        public static string ThisMonth { get { return "This month"; } }
        /// <summary>
        /// Same text as ToastOffExist; the two names return equal strings.
        /// </summary>
        public static string ToastAlreadyExists { get { return "This item is already offline."; } }
        /// <summary>
        /// Takes no folder name; the text speaks of the folder without naming it.
        /// </summary>
        public static string ToastNeedSync { get { return "The folder must be synced first."; } }
        public static string ToastNoAddedToOff { get { return "The item could not be made available offline."; } }
        public static string ToastNoInternetConnection { get { return "No internet connection."; } }
        public static string ToastOffEnabled { get { return "Offline files are turned off in the settings."; } }
        public static string ToastOffExist { get { return "This item is already offline."; } }
        public static string Today { get { return "Today"; } }
        /// <summary>
        /// Ends in a colon with no newline, so the caller adds the separator before the list of
        /// paths.
        /// </summary>
        public static string TooLongPathInfo { get { return "These paths are too long to keep on the phone:"; } }
        public static string WiFiOnly3 { get { return "Wi-Fi only"; } }
        public static string WithoutDate { get { return "Without date"; } }
        public static string WizAutouploadInfo { get { return "Photos and videos from the camera are uploaded to the disk automatically."; } }
        public static string WizPhotoSelect { get { return "Which photos should be uploaded?"; } }
        public static string Yes { get { return "Yes"; } }
        /// <summary>
        /// Yesterday, Today, ThisMonth, SevenDays and WithoutDate are plain labels with no
        /// placeholders; each property returns the same literal on every call.
        /// </summary>
        public static string Yesterday { get { return "Yesterday"; } }
    }
}
