/*
 * Describes photo access as nested read-only views: the photo manager exposes a folder list, which
 * also names a camera folder and finds folders by path; each folder carries its photo list, title,
 * path and category, and each photo can produce a thumbnail task.
 */
using System.Drawing;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device
{
    public interface IPhotoManager : IMobileResManager
    {
        IPhotoFolderList Folders { get; }
    }

    public interface IPhotoFolderList : IDataItemList<IPhotoFolder>
    {
        IPhotoFolder CameraFolder { get; }

        IPhotoFolder Find(string path);
    }

    public interface IPhotoFolder : IObjectIdKeyDataItem
    {
        IPhotoList Items { get; }

        string Title { get; }

        string Path { get; }

        MediaFolderCategory Category { get; }
    }

    public interface IPhotoList : IDataItemList<IPhoto>
    {
    }

    public interface IPhoto : IBaseMedia, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Writes a JPEG of the given size into the consumer; the task is returned unstarted.
        /// </summary>
        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
    }
}
