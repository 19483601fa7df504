/*
 * Exposes files recovered by an SD card scan as app documents. Every scanned file passed to
 * AddScanMedia lands under one virtual app item, found or created in the manager's
 * AppDocumentList, and is wrapped as an AppDocumentFile whose local copy location sits under the
 * device's scan save path; each addition raises ContentItemCommited. Loading only moves the list's
 * sync state to Loaded, and saving the list or a file throws NotSupportedException. A file's
 * contents are read through Open, which blocks while asking the device's fetch manager for the
 * file, or through Get, which hands the local path to a ReadFileTask.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// Owns one AppDocumentList for its lifetime. App items and files keep a reference back to this
    /// manager so they can reach the device through Device.
    /// </summary>
    internal class AppDocumentManager : BaseMobileReadSync, IAppDocumentManager
    {
        private SDCardDevice device;
        private AppDocumentList documents;

        /// <summary>
        /// Key of the single app item that groups all scanned documents; AddScanMedia passes it to
        /// AppDocumentList.Add, which returns the existing item after the first call.
        /// </summary>
        private string virtualAppId = "com.syromex.sdcard";
        /// <summary>
        /// Used as both the app name and the sandbox name of that single item.
        /// </summary>
        private string appName = "syromex";

        public AppDocumentManager(SDCardDevice device)
        {
            this.device = device;
            this.documents = new AppDocumentList(this);
        }

        public IScanMedia AddScanMedia(ScanMedia media)
        {
            // AppDocumentList.Add returns the existing item when this key is already present, so
            // every scanned file joins the same item: three calls give one item holding three
            // files.
            AppDocumentItem item = (AppDocumentItem)this.documents.Add(this.virtualAppId, this.appName, this.appName);
            // Adding the file and raising the event both happen under the file list's SyncRoot, so
            // commit handlers run while that lock is held.
            lock (item.Documents.SyncRoot)
            {
                IScanMedia result = item.Documents.AddFile(media);
                this.OnContentItemCommited(new DataItemCommitEventArgs((AppDocumentFile)result, DataItemState.Added));
                return result;
            }
        }

        /// <summary>
        /// Only resets state: while the list is not Loaded it drops any entries. It returns null
        /// instead of a task and never calls completed.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (this.documents.SyncState != SyncState.Loaded)
            {
                this.documents.ListClear();
            }

            return null;
        }

        /// <summary>
        /// Runs the list's load worker inside the caller's task. GetLoadTask builds that inner task
        /// without callbacks and without starting it, leaving ExecuteTask to run it.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState)
        {
            AsyncTask loadTask = this.documents.GetLoadTask(null, null);
            return task.ExecuteTask(loadTask, 1);
        }

        public SDCardDevice Device
        {
            get
            {
                return this.device;
            }
        }

        /// <summary>
        /// The explicit interface property and the public Apps property return the same list
        /// instance.
        /// </summary>
        IAppDocumentList IAppDocumentManager.Apps
        {
            get
            {
                return this.documents;
            }
        }

        public AppDocumentList Apps
        {
            get
            {
                return this.documents;
            }
        }

        /// <summary>
        /// A single "*" entry rather than a list of specific extensions like the music manager's.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                return null;
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Read | MediaCapacitability.Write | MediaCapacitability.Clear;
            }
        }

        /// <summary>
        /// Static and returned as-is by SupportFileExtensions, so every manager instance and every
        /// caller shares this one array.
        /// </summary>
        private static string[] supportFileExtensions = new string[] { "*" };

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation.
        /// </summary>
        private void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            DataItemCommitEventHandler eventHandler = this.ContentItemCommited;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }
        public event DataItemCommitEventHandler ContentItemCommited;

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.ProgLoadFromMobile;
            }
        }
    }

    /// <summary>
    /// List of app items, looked up by AppId. Its sync state lives here, written under syncRoot,
    /// rather than in the manager.
    /// </summary>
    internal class AppDocumentList : DataItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
    {
        AppDocumentManager owner;

        public AppDocumentList(AppDocumentManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Find-or-create: a duplicate appId returns the existing item unchanged, so appName and
        /// sandboxName are used only when the item is first created.
        /// </summary>
        public IAppDocumentItem Add(string appId, string appName, string sandboxName)
        {
            IAppDocumentItem result = this.Find(appId);
            if (result == null)
            {
                result = new AppDocumentItem(this.owner, appId, appName, sandboxName);
                this.Add(result);
            }

            return result;
        }

        /// <summary>
        /// Linear scan using the string == operator, an ordinal, case-sensitive match; returns the
        /// first match or null. A null appId matches an item whose AppId is null.
        /// </summary>
        public IAppDocumentItem Find(string appId)
        {
            foreach (var item in this)
            {
                if (item.AppId == appId)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Saving the list is not supported; both overloads throw.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the task immediately and returns it; completed is reached through that task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetLoadTask(completed, userState);
            task.Start();

            return task;
        }

        /// <summary>
        /// Builds but does not start the task, so a caller can either start it, as Load does, or
        /// run it inside another task, as the manager's OnLoad does.
        /// </summary>
        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(this.OnLoadWorker), true, completed, userState);
        }

        /// <summary>
        /// Under the lock, the state passes through Loading, unless it was already Loaded, and ends
        /// as Loaded; the worker returns true.
        /// </summary>
        private bool OnLoadWorker(AsyncTask task, object userState)
        {
            bool isLoaded = false;
            lock (syncRoot)
            {
                if (this.syncState == SyncState.Loaded)
                {
                    isLoaded = true;
                }
                else
                {
                    this.syncState = SyncState.Loading;
                    isLoaded = true;
                }

                if (isLoaded)
                {
                    syncState = SyncState.Loaded;
                }
                else
                {
                    syncState = SyncState.Idle;
                }
            }

            return this.syncState == SyncState.Loaded;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.None;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read;
            }
        }

        /// <summary>
        /// Read without the lock by the SyncState getter and written under syncRoot by
        /// OnLoadWorker.
        /// </summary>
        SyncState syncState;
        private object syncRoot = new object();
    }

    /// <summary>
    /// One app's group of documents. The app id, name and sandbox name live in the base record, and
    /// the files in a per-item AppDocumentFileList that points back to this item.
    /// </summary>
    internal class AppDocumentItem : DataItem<BaseAppDocRecord>, IAppDocumentItem
    {
        AppDocumentManager owner;
        AppDocumentFileList docs;
        public AppDocumentItem(AppDocumentManager owner, string appId, string appName, string sandboxName)
        {
            this.owner = owner;
            this.docs = new AppDocumentFileList(this);

            this.Record.appid = appId;
            this.Record.appname = appName;
            this.Record.sandboxName = sandboxName;
        }

        #region IAppDocumentItem 成员


        /// <summary>
        /// No thumbnail support: both this and SetThumbnail return null rather than a task and
        /// never call completed.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public AppDocumentManager Owner
        {
            get
            {
                return this.owner;
            }
        }

        public string AppId
        {
            get
            {
                return this.Record.appid;
            }
        }

        public string AppName
        {
            get
            {
                return this.Record.appname;
            }
        }

        public string SandBoxName
        {
            get
            {
                return this.Record.sandboxName;
            }
        }

        public string RootPath
        {
            get
            {
                return this.Record.rootpath;
            }
        }

        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get
            {
                return this.docs;
            }
        }

        public AppDocumentFileList Documents
        {
            get
            {
                return this.docs;
            }
        }
        #endregion
    }

    /// <summary>
    /// Files of one app item; each file created here receives the owning item, through which it
    /// reaches the manager and the device.
    /// </summary>
    internal class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>, IAppDocumentFileList
    {
        AppDocumentItem owner;
        public AppDocumentFileList(AppDocumentItem owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Wraps a scan result and appends it without a duplicate check, so the same media added
        /// twice gives two entries.
        /// </summary>
        public IScanMedia AddFile(ScanMedia media)
        {
            AppDocumentFile file = new AppDocumentFile(this.owner, media);
            this.Add(file);
            return file;
        }

        /// <summary>
        /// Builds the file from a path alone, leaving its local path empty, and appends it, again
        /// without a duplicate check.
        /// </summary>
        public IAppDocumentFile AddFile(string fileName)
        {
            AppDocumentFile media = new AppDocumentFile(this.owner, fileName);
            this.Add(media);

            return media;
        }

        /// <summary>
        /// Ordinal comparison against each file's Path; returns the first match, or null when none
        /// matches.
        /// </summary>
        public IAppDocumentFile Find(string path)
        {
            foreach (var item in this)
            {
                if (string.Equals(item.Path, path))
                {
                    return item;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// One scanned document. Record holds the metadata; the object also tracks the scan id, where
    /// its local copy should be, and a download state that Open waits on.
    /// </summary>
    internal class AppDocumentFile : DataItem<BaseAppDocumentFileRecord>, IAppDocumentFile, IScanMedia
    {
        AppDocumentItem owner;
        private string localPath;
        private string downloadId;
        private DownloadStateType downloadState;

        /// <summary>
        /// Fills title, file name, extension, media type and MIME type from the path using the
        /// UnixPath helpers; the local path defaults to empty.
        /// </summary>
        public AppDocumentFile(AppDocumentItem owner, string path, string localPath = "")
        {
            this.owner = owner;
            this.localPath = localPath;

            this.Path = path;

            this.Title = System.IO.UnixPath.GetFileNameWithoutExtension(path);
            this.FileName = System.IO.UnixPath.GetFileName(path);

            string extension = this.Extension = System.IO.UnixPath.GetExtensionWithoutDot(path);
            this.MediaType = MediaTypeHelper.MediaTypeByExtension(extension);
            this.MimeType = MimeTypes.MimeTypeByExtension(extension);
        }

        /// <summary>
        /// Record.Path takes the path on the card, while localPath points at the local copy
        /// location, so Path and LocalPath differ for scanned files.
        /// </summary>
        public AppDocumentFile(AppDocumentItem owner, ScanMedia media)
        {
            this.owner = owner;

            this.Record.FileName = media.FileName;
            this.Record.Path = media.DeviceFilePath;
            this.Record.FileSize = media.Size;
            string extension = this.Extension = System.IO.UnixPath.GetExtensionWithoutDot(media.FileName);
            this.MediaType = MediaTypeHelper.MediaTypeByExtension(extension);
            this.MimeType = MimeTypes.MimeTypeByExtension(extension);
            this.downloadId = media.Id;
            this.FileValid = media.FileValid;
            this.IsDeleted = media.IsDeleted;
            this.Record.Title = System.IO.UnixPath.GetFileNameWithoutExtension(media.FileName);
            // The scan save path joined with the media Id minus any directory and extension: with
            // a save path of D:\ScanSDCard and an Id of abc.dat this gives D:\ScanSDCard\abc. The
            // owner's manager must already have its device, since the path is read through
            // owner.Owner.Device.
            this.localPath = System.IO.Path.Combine(this.owner.Owner.Device.ScanSavePath, System.IO.Path.GetFileNameWithoutExtension(media.Id));
        }

        public string LocalPath
        {
            get
            {
                return this.localPath;
            }
        }

        #region IFileMedia Members

        /// <summary>
        /// Ignores mode and options and always opens read-only. Blocks the calling thread: until
        /// the download state is Failed, it returns a read stream once the state is Success and the
        /// local file exists, and otherwise asks the fetch manager again to prioritize this file
        /// and sleeps 500 ms before rechecking. Returns null once the state becomes Failed.
        /// </summary>
        public System.IO.Stream Open(FileStreamAccess mode, System.IO.FileOptions options)
        {
            while (this.downloadState != DownloadStateType.Failed)
            {
                if (this.DownloadLocalType == DownloadStateType.Success && System.IO.File.Exists(this.LocalPath))
                {
                    return System.IO.File.OpenRead(this.LocalPath);
                }
                else
                {
                    this.Owner.Owner.Device.FetchManager.AddPriorityFetchFile(this);
                    System.Threading.Thread.Sleep(500);
                }
            }

            return null;
        }

        #endregion

        #region IMobileItemSync 成员

        /// <summary>
        /// Reads from the local copy path, not from the card path held in Path.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new ReadFileTask(this, this.Owner.Owner.Device, this.LocalPath, storage, completed, userState);
        }

        /// <summary>
        /// Writing is not supported: returns null rather than a task.
        /// </summary>
        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IThumbnailMedia Members

        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion
        #region IMobileSync 成员

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        IAppDocumentItem IAppDocumentFile.Owner
        {
            get
            {
                return this.owner;
            }
        }

        public AppDocumentItem Owner
        {
            get
            {
                return this.owner;
            }
        }

        #region IBaseMedia Members

        public MediaAttributes Attributes
        {
            get
            {
                return MediaAttributes.None;
            }
        }

        public long Size
        {
            get
            {
                return this.Record.FileSize;
            }

            set
            {
                this.Record.FileSize = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.Record.FileName;
            }

            set
            {
                this.Record.FileName = value;
            }
        }

        public string Path
        {
            get
            {
                return this.Record.Path;
            }

            set
            {
                this.Record.Path = value;
            }
        }

        public string Extension
        {
            get
            {
                return this.Record.Extension;
            }

            set
            {
                this.Record.Extension = value;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return this.Record.StoreMedium;
            }
        }

        public string MimeType
        {
            get
            {
                return this.Record.MimeType;
            }

            set
            {
                this.Record.MimeType = value;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return this.Record.MediaType;
            }

            set
            {
                this.Record.MediaType = value;
            }
        }

        public string Title
        {
            get
            {
                return this.Record.Title;
            }

            set
            {
                this.Record.Title = value;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return this.Record.AddedTime;
            }

            set
            {
                this.Record.AddedTime = value;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return this.Record.ModifiedTime;
            }

            set
            {
                this.Record.ModifiedTime = value;
            }
        }

        #endregion

        #region IScanMedia 成员

        /// <summary>
        /// The scan id copied from ScanMedia.Id; the local copy's name is this id without its
        /// extension.
        /// </summary>
        public string Id
        {
            get
            {
                return this.downloadId;
            }

            set
            {
                this.downloadId = value;
            }
        }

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
        /// Open polls this value; setting it to Success, with the local file present, or to Failed
        /// ends Open's wait.
        /// </summary>
        public DownloadStateType DownloadLocalType
        {
            get
            {
                return this.downloadState;
            }
            set
            {
                this.downloadState = value;
            }
        }
        #endregion
    }
}
