using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Receives a file's data: it gives the stream to write into.
    /// </summary>
    public interface IFileConsumer
    {
        Stream Create(FileOptions options);
    }

    /// <summary>
    /// Supplies a file's data: it gives the stream to read from.
    /// </summary>
    public interface IFileProvider
    {
        Stream Open();
    }

    /// <summary>
    /// Supplies the data of a file on disk.
    /// </summary>
    public class FileProvider : IFileProvider
    {
        private string path;

        public FileProvider(string path)
        {
            this.path = path;
        }

        public Stream Open()
        {
            return File.OpenRead(this.path);
        }
    }

    /// <summary>
    /// Copies between providers and consumers.
    /// </summary>
    public static class IFileProviderHelper
    {
        /// <summary>
        /// Returns an unstarted task that copies the provider's data into the consumer in chunks of
        /// bufferSize bytes.
        /// </summary>
        public static AsyncTask CopyToAsync(IFileProvider provider, IFileConsumer consumer, int bufferSize, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                using (Stream source = provider.Open())
                using (Stream target = consumer.Create(FileOptions.SequentialScan))
                {
                    source.CopyTo(target, bufferSize);
                }
                return true;
            }, null, completed, userState);
        }
    }
}
