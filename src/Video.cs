/*
 * Represents one recovered video as a data item whose metadata lives in a VideoRecord and whose
 * local copy is fetched on demand. VideoList.Add builds it from a scanned entry, setting the
 * download id, file name and local path, and the fetching side later updates DownloadLocalType.
 * Reads go through Open, which keeps asking the device's fetch manager to prioritise this file
 * until the local copy exists or the download fails. Get and GetThumbnail hand the local path to
 * task objects. Save runs a task that only accepts pending changes.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using Microsoft.Win32;

using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Tasks;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.SDCard
{
    class Video : DataItem<Video.VideoRecord>, IVideo, IScanMedia
    {
        /// <summary>
        /// The owning folder supplies the device, through its manager, for fetch requests and file
        /// tasks, so it must be set before Open, Get or GetThumbnail run.
        /// </summary>
        VideoFolder folder;
        private MediaAttributes attrs = MediaAttributes.None;
        /// <summary>
        /// Backs Id, the key shared with the scan entry; it is separate from the numeric id kept in
        /// the record.
        /// </summary>
        private string downloadId;
        /// <summary>
        /// Starts as None, the enum's zero value, and is changed only through DownloadLocalType.
        /// </summary>
        private DownloadStateType downloadState;

        /// <summary>
        /// A plain field bag for the item's stored metadata. Its defaults mark a new record as a
        /// saved video on phone memory with zero size and duration.
        /// </summary>
        internal class VideoRecord : DataRecord
        {
            public StoreMedium storeMedium = StoreMedium.Memory;
            public MediaType type = MediaType.Video;
            public Size Resolution;
            public MediaCategoryType category = MediaCategoryType.SavedVideo;
            public string mimeType = string.Empty;
            public long id = 0;
            public string title;
            public string filename;
            public string extension;
            public string path;
            public double duration = 0;
            public long fileSize = 0;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string album;
            public string artist;
            public string genre;
            public int year;

            public VideoRecord()
            {
            }

            /// <summary>
            /// Fills the record from a file already on disk. Title and extension come from the
            /// path, while size and timestamps come from the file itself, so reading Length fails
            /// if the file is missing. Example: D:\v\clip.mp4 gives title clip, filename clip.mp4
            /// and extension mp4.
            /// </summary>
            public VideoRecord(string path, long id)
            {
                this.id = id;
                this.title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.path = path;
                this.filename = System.IO.Path.GetFileName(path);
                this.extension = System.IO.Path.GetExtension(path).TrimStart(new char[] { '.' });

                FileInfo info = new FileInfo(path);
                this.fileSize = info.Length;
                this.addedTime = info.CreationTime;
                this.modifiedTime = info.LastWriteTime;                
            }            
        }

        public Video(VideoFolder folder)
        {
            this.folder = folder;
            // Starts from an empty record; VideoList.Add then fills in the fields through the
            // properties.
            this.Record = new VideoRecord();
        }

        #region IMobileItemSync Members

        /// <summary>
        /// Only a New item has its changes accepted here. Items in other states pass through
        /// unchanged, and the work reports success in every case.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState itemState = this.ItemState;
            switch (itemState)
            {
                case DataItemState.New:
                    this.AcceptChanges();
                    break;
            }
            return true;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successful)
            {
                // 保存成功，调用AcceptChanges，以后就不用向SD卡中上传数据了
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Wraps OnSaveWork in a task that is started before it is returned; OnSaveCompleted
        /// accepts changes again when the task reports success.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(
                        new AsyncTaskWorkCallback(this.OnSaveWork),
                        null,
                        this.OnSaveCompleted, 
                        userState,
                        callback, 
                        this);
            task.Start();
            return task;
        }

        #endregion

        #region IMobileWriteFile members
        /// <summary>
        /// 上传视频
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public IAsyncTask Put(IFileProvider stream, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion
        #region IMobileThumbnailMedia members
        /// <summary>
        /// 获取略缩图
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="resolution"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution,
                                        SyncCompletedHandler completed, object userState)
        {
            return new ThumbnailTask(this, folder.Owner.Device, this.Path,
                                    storage, resolution, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new ReadFileTask(this, folder.Owner.Device, this.Path,
                                    storage, completed, userState);
        }

        /// <summary>
        /// Only reads are served; until the download succeeds and the file exists, it asks the
        /// fetch manager to prioritise this file and polls every 500 ms.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            if (FileStreamAccess.Read == access)
            {
                // The loop ends only when the file arrives or the download fails, so a file that
                // never arrives blocks the caller.
                while (this.downloadState != DownloadStateType.Failed)
                {
                    // Success alone is not enough: the file at Path must also exist before it is
                    // opened.
                    if (this.DownloadLocalType == DownloadStateType.Success && File.Exists(this.Path))
                        return File.OpenRead(this.Path);
                    // Runs on every pass, so the fetch manager receives the same item again every
                    // 500 ms while the caller waits.
                    folder.Owner.Device.FetchManager.AddPriorityFetchFile(this);
                    Thread.Sleep(500);
                }
                // Reached once the state becomes Failed, including when it is already Failed on
                // entry.
                return null;
            }
            else
                return null;
        }
        #endregion

        #region IPlayable、IVideo member

        /// <summary>
        /// 获取分辨率
        /// </summary>
        public Size Resolution
        {
            get 
            {
                return new Size(0, 0);
            }
        }

        /// <summary>
        /// 获取持续时间
        /// </summary>
        public double Duration
        {
            // Divides the stored value by 1000 in floating point, so a record duration of 1500
            // gives 1.5.
            get { return this.Record.duration / 1000;}
        }
        #endregion
        #region IMobileCacheContent members

        /// <summary>
        /// mime格式
        /// </summary>
        public string MimeType
        {
            get { return this.Record.mimeType; }
        }

        /// <summary>
        /// 艺术家
        /// </summary>
        public string Artist
        {
            get { return this.Record.artist; }
            set { this.Record.artist = value; }
        }

        /// <summary>
        /// 专辑
        /// </summary>
        public string Album
        {
            get { return this.Record.album; }
            set { this.Record.album = value; }
        }

        /// <summary>
        /// 歌曲类型
        /// </summary>
        public string Genre
        {
            get { return this.Record.genre; }
            set { this.Record.genre = value; }
        }

        /// <summary>
        /// 年代
        /// </summary>
        public int Year
        {
            get { return this.Record.year; }
            set { this.Record.year = value; }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return this.Record.title; }
            set { this.Record.title = value; }
        }

        public string FileName
        {
            get { return this.Record.filename; }
            set 
            {
                this.Record.filename = value;
                // The extension is derived before the MIME lookup, which depends on it. Example:
                // clip.mp4 gives .mp4; the dot becomes a space, which TrimStart drops, leaving
                // mp4. The title becomes clip.
                this.Record.extension = System.IO.Path.GetExtension(this.Record.filename).Replace('.', ' ').TrimStart();
                this.Record.title = System.IO.Path.GetFileNameWithoutExtension(this.Record.filename);
                this.Record.mimeType = MimeTypes.MimeTypeByExtension(this.Record.extension);                
            }
        }

        public string Path
        {
            get { return this.Record.path; }
            set { this.Record.path = value; }
        }

        public string Extension
        {
            get { return this.Record.extension; }
        }

        public long Size
        {
            get { return this.Record.fileSize; }
            set { this.Record.fileSize = value; }
        }

        /// <summary>
        /// 添加日期
        /// </summary>
        public DateTime AddedTime
        {
            get { return this.Record.addedTime; }
        }

        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return this.Record.modifiedTime; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.Record.storeMedium; }
        }

        public MediaType MediaType
        {
            get { return this.Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return this.attrs; }
        }

        /// <summary>
        /// 媒体类型
        /// </summary>
        public MediaCategoryType Category
        {
            get { return this.Record.category; }
        }

        #endregion

        /// <summary>
        /// This string is the item's key: the explicit IObjectIdKeyDataItem.Id below returns it
        /// too, so the data item's object id is the download id.
        /// </summary>
        public string Id
        {
            get { return this.downloadId; }
            set { this.downloadId = value; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Id; }
        }

        /// <summary>
        /// FileValid and IsDeleted can be set only within this assembly; VideoList.Add copies both
        /// from the scanned entry.
        /// </summary>
        public FileValidLevel FileValid
        {
            get;
			internal set;
        }

        public bool IsDeleted
        {
            get;
			internal set;
        }

        /// <summary>
        /// Reads and writes the same field that Open's loop checks. Setting Failed ends a waiting
        /// Open on its next check, and setting Success lets it open the file once the file exists.
        /// </summary>
        public DownloadStateType DownloadLocalType
        {
            get
            {
                return this.downloadState;
            }
            set
            {
                downloadState = value;
            }
        }
    }
}
