namespace Yandex.Disk.WP.Portable.Types
{
    /// <summary>
    /// The offline state of an item, stored as its number.
    /// </summary>
    public enum OfflineStatus
    {
        /// <summary>Not offline: only on the server.</summary>
        None = 0,
        /// <summary>Queued for download.</summary>
        Pending = 1,
        /// <summary>Being removed from the phone.</summary>
        Deleting = 2,
        /// <summary>Downloading.</summary>
        Syncing = 3,
        /// <summary>Kept on the phone, in step with the server.</summary>
        Synced = 4,
        /// <summary>Cancelled: to be removed.</summary>
        Cancel = 5,
        /// <summary>Changed on the server, waiting to be downloaded again.</summary>
        Waiting = 6,
        /// <summary>A folder waiting for its items.</summary>
        Queued = 7,
        /// <summary>To be downloaded again whatever the local copy.</summary>
        ForceDownload = 8,
        /// <summary>The user's own file.</summary>
        UserFile = 9,
    }
}
