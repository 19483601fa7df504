using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    [Flags]
    public enum DeviceCapacitabilities
    {
        Photo = 1,
        Music = 2,
        Video = 4,
        Document = 8,
        AndroidScan = 16,
    }

    public enum MobilePlatformID
    {
        Android,
        IOSDevice,
        SDCard,
    }

    /// <summary>
    /// A device as the host sees it: its information, its connection and its managers.
    /// </summary>
    public interface IMobileDevice
    {
        IDeviceInfo DeviceInfo { get; }

        IDeviceConnection Connection { get; }

        DeviceCapacitabilities Capacitabilities { get; }

        IPhotoManager PhotoManager { get; }

        IMusicManager MusicManager { get; }

        IVideoManager VideoManager { get; }

        IAppDocumentManager AppDocumentManager { get; }

        IStorageSpaceInfos StorageInfos { get; }
    }

    public interface IDeviceInfo
    {
        string Model { get; }

        string Manufacturer { get; }

        string CustomName { get; }

        string IMEI { get; }

        MobilePlatformID OSPlatform { get; }

        Size ScreenSize { get; }
    }

    /// <summary>
    /// What a device reports of itself when it is found, before it is opened.
    /// </summary>
    public interface IDeviceBaseInfo
    {
        string SerialNumber { get; }

        string Model { get; }

        string Manufacturer { get; }

        string Name { get; }

        string IMEI { get; }

        MobilePlatformID Platform { get; }
    }

    public enum RawScanType
    {
        All,
    }

    public enum RawScanFileType
    {
        All,
    }

    /// <summary>
    /// Starts and stops the scan that recovers a device's files; the host asks the connection's
    /// services for it.
    /// </summary>
    public interface IRecoveryManager
    {
        IAsyncTask RawScan(RawScanType scanType, RawScanFileType scanFileTypes, SyncCompletedHandler completed, object userState);

        void StopAllRecover();

        void BeginBatchRecover();

        void EndBatchRecover();
    }
}
