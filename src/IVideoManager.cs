/*
 * Declares the internal video cache manager, which extends the mobile resource manager with adding
 * scanned media and a folder list. It also declares a read-only photo record and a delegate that
 * receives a drive name.
 */
using System;

using IResource = ZALRELIN.Conversion.IMobileResManager;

namespace ZALRELIN.Device.SDCard
{
    public delegate void SDCardListChangedEventHandler(string driveName);

    /// <summary>
    /// 缓存管理类接口
    /// </summary>
    internal interface IVideoManager : IResource
    {
        IScanMedia AddScanMedia(ScanMedia media);

        /// <summary>
        /// 缓存数据项文件夹列表
        /// </summary>
        IVideoFolderList Folders { get; }
    }

    internal interface IPhotoInfo
    {
        int Id { get; }

        string Title { get; }

        string Path { get; }

        long Size { get; }

        DateTime CreateTime { get; }
    }
}
