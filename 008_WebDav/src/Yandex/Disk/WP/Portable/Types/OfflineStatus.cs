namespace Yandex.Disk.WP.Portable.Types
{
    /// <summary>
    /// The offline state of an item, stored as its number. Names that the code uses for one state
    /// share its value.
    /// </summary>
    public enum OfflineStatus
    {
        /// <summary>Not offline: only on the server.</summary>
        None = 0,
        Not = None,
        NotOffline = None,
        Online = None,
        /// <summary>Queued for download.</summary>
        Pending = 1,
        /// <summary>Being removed from the phone.</summary>
        Deleting = 2,
        DeletedLocal = Deleting,
        DeletedLocalSynced = Deleting,
        /// <summary>Downloading.</summary>
        Syncing = 3,
        InProgress = Syncing,
        Processing = Syncing,
        /// <summary>Kept on the phone, in step with the server.</summary>
        Synced = 4,
        Sync = Synced,
        Succ = Synced,
        Offline = Synced,
        Got = Synced,
        /// <summary>Cancelled: to be removed (the unknown state).</summary>
        Cancel = 5,
        Unknown = Cancel,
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
