/*
 * Declares the music side of a device: a media manager that is loaded like the others and exposes
 * the tracks and the playlists. A playlist holds items that refer to media by id rather than
 * holding the tracks themselves, and the playlist collection adds by name and saves through a
 * task.
 */
using System.Collections;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device
{
    public interface IMusicManager : IMobileResManager
    {
        IAudioList Musics { get; }

        IPlaylists Playlists { get; }
    }

    public interface IAudioList : IDataItemList<IAudio>
    {
    }

    public interface IAudio : IPlayableMedia, IObjectIdKeyDataItem
    {
    }

    /// <summary>
    /// Unlike the other lists here, a plain non-generic collection, so its elements come out as
    /// object and need a cast.
    /// </summary>
    public interface IAudioCategoryList : ICollection
    {
    }

    public interface IAudioCategory : ILongIdKeyDataItem
    {
    }

    public interface IPlaylists : IDataItemList<IPlaylist>
    {
        /// <summary>
        /// Adds a playlist of that name, or returns the one that has it.
        /// </summary>
        IPlaylist Add(string name);

        IPlaylist Find(object id);

        /// <summary>
        /// Saves every playlist; the task is returned unstarted.
        /// </summary>
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    public interface IPlaylist : IObjectIdKeyDataItem
    {
        string Title { get; }

        IPlaylistItems Items { get; }
    }

    public interface IPlaylistItems : IDataItemList<IPlaylistItem>
    {
        IPlaylistItem Add(object mediaId);

        IPlaylistItem FindById(object id);

        bool RemoveById(object id);
    }

    public interface IPlaylistItem : IObjectIdKeyDataItem
    {
        object MediaId { get; }
    }
}
