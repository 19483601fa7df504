/*
 * Declares the shared enumerations for media items, folders, storage and manager synchronization;
 * several are bit flags whose members are powers of two, and the plain ones take their values from
 * zero in declaration order.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Combine with bitwise OR: Readable | NewAdded is 9; test one member with a mask or HasFlag.
    /// </summary>
    [Flags]
    public enum MediaAttributes
    {
        None = 0,
        Readable = 1,
        WriteProtected = 2,
        FrequenceCopy = 4,
        NewAdded = 8,
    }

    /// <summary>
    /// Unnumbered members count from zero, so Library is 0 and Recovery is 3, and inserting a
    /// member in the middle shifts every later value.
    /// </summary>
    public enum MediaFolderCategory
    {
        Library,
        CameraRoll,
        Playlist,
        Recovery,
    }

    public enum MediaFolderKind
    {
        User,
    }

    public enum StoreMedium
    {
        Main,
        Memory,
        Card,
        ExternalCard,
        HardDisk,
    }

    public enum MediaType
    {
        Unknown,
        Image,
        Audio,
        Video,
        Document,
    }

    public enum MediaCategoryType
    {
        Undefine,
        JpgImage,
        PngImage,
        SavedVideo,
    }

    public enum PhotoOrientation
    {
        Left90,
    }

    public enum PlaylistType
    {
        Normal,
    }

    /// <summary>
    /// Each capability is one bit, so Read | GetThumbnail is 65 and the highest, ScrollSpeedChange,
    /// is 2048.
    /// </summary>
    [Flags]
    public enum MediaCapacitability
    {
        Read = 1,
        Write = 2,
        Clear = 4,
        Add = 8,
        Remove = 16,
        Encode = 32,
        GetThumbnail = 64,
        GroupSelect = 128,
        PlaylistUpdate = 256,
        RandomPlay = 512,
        RepeatPlay = 1024,
        ScrollSpeedChange = 2048,
    }

    [Flags]
    public enum MobileSyncSupports
    {
        Read = 1,
        Save = 2,
        Sync = 4,
        Async = 8,
    }

    [Flags]
    public enum MobileSyncMethods
    {
        /// <summary>
        /// None is 0, so a value with no method bits set compares equal to None.
        /// </summary>
        None = 0,
        InMemory = 1,
        Variables1 = 2,
        Tree = 4,
        Progressive = 8,
        Sumcheck = 16,
    }

    public enum MobileResLoadWays
    {
        NotNeedFetch,
        ProgLoadFromMobile,
        Progressive,
    }

    /// <summary>
    /// Where a manager's data stands: the photo manager goes through Syncing to DataSynced, the
    /// others through Loading to Loaded.
    /// </summary>
    public enum SyncState
    {
        /// <summary>
        /// NotSync is 0, the value an unset field of this type holds.
        /// </summary>
        NotSync,
        Idle,
        Loading,
        Loaded,
        Failed,
        SyncingDataFromDevice,
        DataSynced,
    }

    public enum PurposeOfPrepareLoad
    {
        Open,
    }

    public enum PurposeOfPrepareSave
    {
        Open,
        SyncStart,
        SyncEnd,
        Sync,
        AddItem,
        DeleteItem,
        Clear,
        Save,
        MassStorage,
    }

    public enum FileStreamAccess
    {
        Read,
        Write,
    }
}
