using System;

namespace ZALRELIN.Device.SDCard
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
    }
}
