/*
 * Represents one scanned photo on the SD card device as a data item whose fields live in a
 * PhotoRecord. PhotoList.Add(ScanMedia) creates each one and fills Id, FileName, Path, Size and
 * the deletion and validity flags. The owning PhotoFolder leads to the PhotoManager and from there
 * to the device. Reading depends on the download state in downloadState: Open polls it directly,
 * while Get and GetThumbnail pass Path and this photo to ReadFileTask and ThumbnailTask, and
 * ThumbnailTask polls DownloadLocalType the same way. Save starts an async task that commits
 * pending changes.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using System.Drawing;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 存储在本地的照片
    /// </summary>
    internal class Photo : DataItem<Photo.PhotoRecord>, IPhoto, IScanMedia
    {
        /// <summary>
        /// Owning folder. Open, Get, GetThumbnail and FolderId dereference it, so they need it to
        /// be non-null; only the PhotoManager property tolerates null.
        /// </summary>
        private PhotoFolder folder;
        /// <summary>
        /// Starts with no flags set, and in this class only ResetNewAdded changes it.
        /// </summary>
        private MediaAttributes attrs;
        private PhotoType photoType;
        /// <summary>
        /// Backing field for Id. It is separate from Record.id, which this class never sets.
        /// </summary>
        private string downloadId;
        /// <summary>
        /// Download progress. Open waits for Success plus an existing file, or for Failed;
        /// ThumbnailTask waits for the file, Success or Failed.
        /// </summary>
        private DownloadStateType downloadState;

        public Photo(PhotoFolder folder, PhotoType Type)
        {
            this.photoType = Type;
            // 创建时间、媒体文件夹
            this.folder = folder;
            // Replaces the record with a fresh one, so the record defaults apply: empty mimetype,
            // storeMedium HardDisk, type Image and orientation Left90. The photo type goes only to
            // the field, not to Record.photoType.
            Record = new Photo.PhotoRecord();
        }

        #region IMedia Members


        /// <summary>
        /// Only Read access is served; any other access value returns null at once.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            if (FileStreamAccess.Read == access)
            {
                // On each pass, the file is opened if the state is Success and the file exists;
                // otherwise the photo is re-queued as a priority fetch and the thread sleeps 500
                // ms. The calling thread blocks until one of those two things happens or the state
                // becomes Failed.
                while (downloadState != DownloadStateType.Failed)
                {
                    if ((downloadState == DownloadStateType.Success) && (File.Exists(this.Path)))
                    {
                        return File.OpenRead(this.Path);
                    }
                    folder.PhotoManager.Device.FetchManager.AddPriorityFetchFile(this);
                    System.Threading.Thread.Sleep(500);
                }
                // Reached only after the state has become Failed.
                return null;
            }
            return null;
        }

        /// <summary>
        /// 写入媒体文件
        /// </summary>
        /// <param name="source">
        /// 提供数据的对象
        /// </param>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// 读取媒体文件
        /// </summary>
        /// <param name="storage">
        /// 接受数据的对象
        /// </param>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            //使用缓存中的照片原始图片。
            return new ReadFileTask(this, folder.PhotoManager.Device, this.Path, storage, completed, userState);
        }

        /// <summary>
        /// 读取对应着媒体的缩小图片
        /// </summary>
        /// <param name="storage">
        /// 接受数据的对象
        /// </param>
        /// <param name="resolution">
        /// 分辨率（图象的长宽）
        /// </param>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // ThumbnailTask waits for the file at Path, decodes it, scales it to resolution.Width
            // by resolution.Height and writes a JPEG into storage. The task result is false if any
            // of these steps throws.
            return new ThumbnailTask(this, folder.PhotoManager.Device, this.Path, storage, resolution, completed, userState);
        }

        /// <summary>
        /// 设置缩略图
        /// </summary>
        /// <param name="source">
        /// 缩略图。一般是.jpg文件
        /// </param>
        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }


        #endregion

        /// <summary>
        /// 重设新增加的标记
        /// </summary>
        internal void ResetNewAdded()
        {
            // Clears just the NewAdded bit. For example, Readable|NewAdded becomes Readable, and a
            // second call changes nothing.
            attrs &= ~MediaAttributes.NewAdded;
        }

        /// <summary>
        /// 真正保存数据的工作函数
        /// </summary>
        /// <param name="task">
        /// 保存工作的任务
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何改变的传递给回调函数
        /// </param>
        /// <returns>
        /// 操作是否成功
        /// </returns>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            // Only a Modified item is committed here. Every other state passes through unchanged,
            // and the work returns true in all cases.
            DataItemState state = this.ItemState;
            if (state == DataItemState.Modified)
            {
                this.AcceptChanges();
            }
            return true;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Commits again when the task result is Ok, which also covers states that OnSaveWork
            // left alone.
            if (e.Result == SyncResult.Ok)
                this.AcceptChanges();
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="callback">
        /// 同步每一个操作完成或者同步完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何改变的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            // OnSaveWork is the work step, OnSaveCompleted the completion step, and this photo the
            // item. The task is started before it is returned.
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
            task.Start();
            return task;
        }

        /// <summary>
        /// 获取或设置媒体文件夹
        /// </summary>
        public PhotoFolder Parent
        {
            [DebuggerStepThrough()]
            get
            {
                return folder;
            }
            internal set
            {
                folder = value;
            }
        }

        /// <summary>
        /// 获取创建当前照片的照片管理器
        /// </summary>
        public PhotoManager PhotoManager
        {
            // Returns null instead of throwing when the photo has no folder.
            [DebuggerStepThrough()]
            get { return folder == null ? null : this.folder.PhotoManager; }
        }

        /// <summary>
        /// Exposes the string download id as the object key for IObjectIdKeyDataItem.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            [DebuggerStepThrough()]
            get { return this.Id; }
        }

        public string Id
        {
            [DebuggerStepThrough()]
            get { return this.downloadId; }
            [DebuggerStepThrough()]
            set
            {
                this.downloadId = value;
            }
        }

        public string Title
        {
            [DebuggerStepThrough()]
            set
            {
                // Writes Record.name only when the value differs. The FileName setter also
                // overwrites name, so setting FileName after Title discards the title.
                if (Title != value)
                {
                    this.Record.name = value;
                }
            }
            get
            {
                return Record.name;
            }
        }

        /// <summary>
        /// 获取/修改媒体文件的文件名
        /// </summary>
        public string FileName
        {
            [DebuggerStepThrough()]
            get { return Record.filename; }
            [DebuggerStepThrough()]
            set
            {
                Record.filename = value;
                // Derives the extension without its dot. GetExtension("a.b.JPG") gives ".JPG",
                // Replace turns it into " JPG", and TrimStart with an empty array trims
                // whitespace, leaving "JPG". A file name with no extension gives "".
                Record.extension = System.IO.Path.GetExtension(Record.filename).Replace('.', ' ').TrimStart(new char[0]);
                // Title is reset from the file name; for example, "a.b.JPG" gives "a.b".
                Record.name = System.IO.Path.GetFileNameWithoutExtension(Record.filename);
                // The MIME type follows the extension just derived, and Category reads it.
                Record.mimetype = Common.MimeTypes.MimeTypeByExtension(Record.extension);
            }
        }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string Extension
        {
            [DebuggerStepThrough()]
            get { return Record.extension; }
        }

        /// <summary>
        /// 获取/修改媒体文件的路径
        /// </summary>
        public string Path
        {
            // Local file location. PhotoList sets it to ScanSavePath joined with the Id minus its
            // extension, and Open, Get and GetThumbnail all read from it.
            [DebuggerStepThrough()]
            get { return Record.path; }
            [DebuggerStepThrough()]
            set { Record.path = value; }
        }

        /// <summary>
        /// 获取/修改媒体文件的大小
        /// </summary>
        public long Size
        {
            [DebuggerStepThrough()]
            get { return Record.filesize; }
            [DebuggerStepThrough()]
            set
            {
                Record.filesize = value;
            }
        }

        /// <summary>
        /// 获取媒体文件建立的日期
        /// </summary>
        public DateTime AddedTime
        {
            [DebuggerStepThrough()]
            get { return Record.addedTime; }
        }

        /// <summary>
        /// 获取媒体文件最近被修改的日期
        /// </summary>
        public DateTime ModifiedTime
        {
            [DebuggerStepThrough()]
            get { return Record.modifiedTime; }
        }

        /// <summary>
        /// 获取照片的方向
        /// </summary>
        public PhotoOrientation Orientation
        {
            [DebuggerStepThrough()]
            get { return default(PhotoOrientation); }
        }
        public PhotoType PhotoType
        {
            [DebuggerStepThrough()]
            get { return photoType; }
        }
        public string FolderId
        {
            // Needs Parent to be set; with a null folder this throws NullReferenceException.
            [DebuggerStepThrough]
            get { return this.Parent.Id; }
        }

        /// <summary>
        /// 获取媒体文件在存储介质上的类型
        /// </summary>
        public StoreMedium StoreMedium
        {
            [DebuggerStepThrough()]
            get { return Record.storeMedium; }
        }

        /// <summary>
        /// 获取媒体类型
        /// </summary>
        public MediaType MediaType
        {
            [DebuggerStepThrough()]
            get { return Record.type; }
        }

        public string MimeType
        {
            [DebuggerStepThrough()]
            get { return Record.mimetype; }
        }

        /// <summary>
        /// 获取媒体文件的属性
        /// </summary>
        public MediaAttributes Attributes
        {
            [DebuggerStepThrough()]
            get { return attrs; }
        }

        /// <summary>
        /// 获取媒体文件类型
        /// </summary>
        public MediaCategoryType Category
        {
            get
            {
                // Exact, case-sensitive match. Only "image/jpeg" gives JpgImage; every other value
                // gives PngImage, including the empty default before FileName is set.
                return MimeType == "image/jpeg" ? MediaCategoryType.JpgImage : MediaCategoryType.PngImage;
            }
        }

        /// <summary>
        /// 获取照片拍摄地点的经度
        /// </summary>
        /// <value>照片拍摄地点的经度</value>
        public double Longitude
        {
            [DebuggerStepThrough()]
            get { return 0; }
        }

        /// <summary>
        /// 获取照片拍摄地点的纬度
        /// </summary>
        /// <value>照片拍摄地点的纬度</value>
        public double Latitude
        {
            [DebuggerStepThrough()]
            get { return 0; }
        }

        /// <summary>
        /// 获取图象的宽和高
        /// </summary>
        public Size Resolution
        {
            get
            {
                return new Size(0, 0);
            }
        }

        /// <summary>
        /// 获取媒体文件是否有效
        /// </summary>
        public FileValidLevel FileValid { get; internal set; }

        /// <summary>
        /// 获取文件是否已经被删除
        /// </summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>
        /// Setting Failed ends the waits in both Open and ThumbnailTask.OnWork. Setting Success
        /// ends ThumbnailTask's wait, and ends Open's once the file exists.
        /// </summary>
        public DownloadStateType DownloadLocalType
        {
            get { return this.downloadState; }
            set { this.downloadState = value; }
        }

        /// <summary>
        /// 媒体文件的记录
        /// </summary>
        public class PhotoRecord : DataRecord
        {
            /// <summary>
            /// 媒体ID
            /// </summary>
            public int id;

            /// <summary>
            /// 媒体文件名（不带后缀）
            /// </summary>
            public string name;

            /// <summary>
            /// 媒体文件名
            /// </summary>
            public string filename;

            /// <summary>
            /// 扩展名
            /// </summary>
            public string extension;

            /// <summary>
            /// 媒体文件所在的路径
            /// </summary>
            public string path;

            /// <summary>
            /// 媒体文件的大小
            /// </summary>
            public long filesize;

            /// <summary>
            /// 媒体文件的建立时间
            /// </summary>
            public DateTime addedTime;

            /// <summary>
            /// 媒体文件最近被修改的时间
            /// </summary>
            public DateTime modifiedTime = DateTime.MinValue;

            /// <summary>
            /// 照片的方向
            /// </summary>
            public PhotoOrientation orientation = PhotoOrientation.Left90;

            /// <summary>
            /// 照片类型
            /// </summary>
            public PhotoType photoType;

            /// <summary>
            /// 媒体文件所在的存储介质类型
            /// </summary>
            public StoreMedium storeMedium = StoreMedium.HardDisk;

            /// <summary>
            /// 媒体类型
            /// </summary>
            public MediaType type = MediaType.Image;

            /// <summary>
            /// Empty until the FileName setter fills it.
            /// </summary>
            public string mimetype = "";
        }
    }
}
