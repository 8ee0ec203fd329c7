namespace Yandex.Disk.WP.Elements
{
    #region Using Directives

    using Windows.ApplicationModel;
    using global::Windows.Storage;

    #endregion

    /// <summary>
    /// These are names of the folders used for previews, thumbnails and caches.
    /// </summary>
    public class TempFolders
    {
        public static string NetPreview = "NPreview";
        public static string LocalPreview = "LPreview";
        public static string NetThumbs = "NThumbs";
        
        public static string LocalCache = "Lcache";
        public static string NetCache = "Ncache";
    }
}
