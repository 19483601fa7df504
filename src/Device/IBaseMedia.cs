using System.IO;
using ZALRELIN.Device.SDCard;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a host reads of every recovered file and how it reads the file's data.
    /// </summary>
    public interface IBaseMedia
    {
        string FileName { get; }

        string Title { get; }

        string Path { get; }

        string Extension { get; }

        long Size { get; }

        string MimeType { get; }

        MediaType MediaType { get; }

        FileValidLevel FileValid { get; }

        bool IsDeleted { get; }

        /// <summary>
        /// Copies the file into the consumer; the task is returned unstarted.
        /// </summary>
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);

        Stream Open(FileStreamAccess access, FileOptions options);
    }

    /// <summary>
    /// Media that can be played and so can stand in a playlist.
    /// </summary>
    public interface IPlayableMedia : IBaseMedia
    {
        double Duration { get; }
    }
}
