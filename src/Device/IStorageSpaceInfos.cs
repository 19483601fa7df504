using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Each entry covers one storage medium by name.
    /// </summary>
    public interface IStorageSpaceInfos
    {
        IStorageSpaceInfo Memory { get; }
        IStorageSpaceInfo Card { get; }
        IStorageSpaceInfo ExternalCard { get; } 

        event EventHandler MountedChanged;

        /// <summary>
        /// Reads the figures; the task is started.
        /// </summary>
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
    }
}
