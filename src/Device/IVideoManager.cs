using System.Drawing;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device
{
    public interface IVideoManager : IMobileResManager
    {
        IVideoFolderList Folders { get; }
    }

    public interface IVideoFolderList : IDataItemList<IVideoFolder>
    {
    }

    public interface IVideoFolder
    {
        IVideoList Items { get; }

        string Title { get; }

        string Path { get; }

        MediaFolderCategory Category { get; }
    }

    public interface IVideoList : IDataItemList<IVideo>
    {
    }

    public interface IVideo : IPlayableMedia, IObjectIdKeyDataItem
    {
        /// <summary>
        /// Writes a JPEG of the given size into the consumer; the task is returned unstarted.
        /// </summary>
        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
    }
}
