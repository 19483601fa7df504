using System;
using ZALRELIN.Device;
using System.Drawing;
using System.IO;
using ZALRELIN.Tasks;
using System.Drawing.Imaging;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 读取媒体文件缩略图的异步任务
    /// </summary>
    internal class ThumbnailTask : AsyncTask
    {
        /// <summary>
        /// Receives the JPEG thumbnail; it is created only after the image has loaded.
        /// </summary>
        private IFileConsumer storage;
        private Size resolution;
        private string filePath;
        private IScanMedia media;
        private SDCardDevice device;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="media">
        /// 要读取的当前媒体文件
        /// </param>
        /// <param name="device">
        /// 获取自动下载的照片
        /// </param>
        /// <param name="filePath">
        /// 要读取的文件的本地路径
        /// </param>
        /// <param name="storage">
        /// 把读取到的数据写到异步任文件中 的对象
        /// </param>
        /// <param name="resolution">
        /// 对缩放后的图象要求的分辨率（大小）
        /// </param>
        /// <param name="completed">
        /// 异步操作完成或者出错时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何更改的传递给回调函数
        /// </param>
        public ThumbnailTask(IScanMedia media, SDCardDevice device, string filePath, IFileConsumer storage, Size resolution, SyncCompletedHandler completed,
                             object userState)
            : base(completed, userState)
        {
            this.storage = storage;
            this.resolution = resolution;
            this.filePath = filePath;
            this.media = media;
            this.device = device;
        }

        /// <summary>
        /// 中断回调函数
        /// </summary>
        /// <returns>
        /// 是否停止操作
        /// </returns>
        public bool ThumbnailCallback()
        {
            // GDI+ requires this delegate. Returning false means scaling is never aborted.
            return false;
        }

        /// <summary>
        /// 工作函数
        /// </summary>
        /// <param name="workUserState">
        /// 用户自定义参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 是否成功
        /// </returns>
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            // Waits until the file exists or the download reports Success or Failed. Each round
            // sleeps 500 ms, then re-queues a pre-fetch. There is no timeout. If the file is
            // missing after that, the open below throws and the task returns false.
            while (!File.Exists(filePath) && media.DownloadLocalType != DownloadStateType.Success
                   && media.DownloadLocalType != DownloadStateType.Failed)
            {
                base.Sleep(500);
                device.FetchManager.AddPreFetchFile(this.media);
            }
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open))
                {
                    // Image.FromStream needs the stream to stay open while the image is used, so
                    // all the work stays inside the using block.
                    Image image = Image.FromStream(stream);
                    Image.GetThumbnailImageAbort thumbnailCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    Image thumbnail = null;
                    try
                    {
                        // The requested width and height are used as given, so the aspect ratio is
                        // not kept. The output is always JPEG, whatever the source format.
                        thumbnail = image.GetThumbnailImage(resolution.Width, resolution.Height, thumbnailCallback, IntPtr.Zero);
                        using (Stream s = storage.Create(FileOptions.SequentialScan))
                        {
                            thumbnail.Save(s, ImageFormat.Jpeg);
                            thumbnail.Dispose();
                            image.Dispose();
                            result = true;
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure both images are released and result stays false.
                        if (thumbnail != null)
                            thumbnail.Dispose();
                        image.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any failure, such as a missing file or data that is not an image, is swallowed in
            // the catch blocks and gives false here.
            return result;
        }
    }
}
