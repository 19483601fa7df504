/*
 * Background task that delivers one recovered file to a consumer. It waits until the engine has
 * written the file to filePath, then copies it to the consumer. OnWork re-requests the file as a
 * priority fetch every 500 ms until the media is marked Success and the file exists, or until it
 * is marked Failed. The copy is a nested task in 512 KiB chunks (524,288 bytes) that reuses this
 * task's completion handler and user state.
 */
using System.IO;
using DeviceInterface = ZALRELIN.Device;

namespace ZALRELIN.Device.SDCard
{
    internal class ReadFileTask : AsyncTask
    {
        IScanMedia media;
        IFileConsumer storage;
        string filePath;

        SyncCompletedHandler cache_completed;
        object cache_userState;
        SDCardDevice device;

        public ReadFileTask(IScanMedia media, SDCardDevice device, string filePath, IFileConsumer storage, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.filePath = filePath;
            this.media = media;
            this.storage = storage;

            this.cache_completed = completed;
            this.cache_userState = userState;
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            bool rtn = false;

            while (media.DownloadLocalType != DownloadStateType.Failed)
            {
                // Success alone is not enough; the loop also waits for the file to appear on disk
                // before copying.
                if (media.DownloadLocalType == DownloadStateType.Success && File.Exists(filePath))
                {
                    break;
                }

                // Repeated calls are harmless because AddPriorityFetchFile ignores an Id that is
                // still pending.
                device.FetchManager.AddPriorityFetchFile(media);
                base.Sleep(500);
            }


            if (media.DownloadLocalType == DownloadStateType.Failed)
            {
                rtn = false;
            }
            else
            {
                AsyncTask task = DeviceInterface.IFileProviderHelper.CopyToAsync(new FileProvider(filePath), storage, 1024 * 512, cache_completed, cache_userState);
                rtn = base.ExecuteTask(task);
            }

            return rtn;
        }
    }
}
