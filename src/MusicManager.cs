/*
 * Presents audio files recovered by an SD card scan as the device's music library. AddScanMedia
 * turns each scan result into a Music item in MusicList, points its Path at the local copy under
 * the device's scan save path, and raises ContentItemCommited. Load runs OnLoadWork on a task,
 * which marks the manager Loaded and bumps SyncVersion without reading anything from the card.
 * Music.Open blocks until the device's fetch manager has fetched the file, and Get hands the same
 * local path to a ReadFileTask. Artists, albums and genres are returned as null, and saving the
 * manager throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using System.IO;


namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// Owns one MusicList and one Playlists for the device; the sync state and version live here,
    /// with syncRoot guarding OnLoadWork's updates.
    /// </summary>
    internal class MusicManager : IMusicManager
    {
        /// <summary>
        /// Extensions without a leading dot. SupportFileExtensions returns this array as-is, so
        /// every caller shares it.
        /// </summary>
        private string[] supportExtensionList = { "aac", "m4a", "mp3", "wma", "m4r", "m4b" };

        SDCardDevice device;
        MusicList musicList;
        Playlists playlists;
        /// <summary>
        /// Incremented on every OnLoadWork run, whether or not the state was already Loaded.
        /// </summary>
        private int syncVersion;

        public MusicManager(SDCardDevice device)
        {
            this.device = device;
            this.musicList = new MusicList(this);
            this.playlists = new Playlists(this);
        }

        /// <summary>
        /// The list's SyncRoot is held both while the item is added and while ContentItemCommited
        /// fires, so handlers run inside that lock.
        /// </summary>
        public IScanMedia AddScanMedia(ScanMedia media)
        {
            lock (this.musicList.SyncRoot)
            {
                IScanMedia result = this.musicList.Add(media);
                this.OnContentItemCommited(new DataItemCommitEventArgs((Music)result, DataItemState.Added));

                return result;
            }
        }
        public SDCardDevice Device
        {
            get
            {
                return device;
            }
        }
        /// <summary>
        /// Returns null instead of a task, so PrepareSave with Clear also returns null and
        /// completed is never called.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #region IMobileSync 成员

        /// <summary>
        /// Drops list and playlist contents whenever the manager is not Loaded, and returns null;
        /// it does not start a load.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (this.syncState != SyncState.Loaded)
            {
                this.musicList.ListClear();
                this.playlists.Clear();
            }

            return null;
        }

        /// <summary>
        /// Adding and deleting need loaded data: a loaded manager gets a DummyAsyncTask instead of
        /// a fresh load, otherwise Load starts one. Clear is passed on to ClearAll, and any other
        /// purpose value throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.AddItem:
                case PurposeOfPrepareSave.DeleteItem:
                    {
                        if (this.SyncState == SyncState.Loaded)
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return this.Load(completed, userState);
                        }
                    }
                case PurposeOfPrepareSave.Clear:
                    {
                        return this.ClearAll(completed, userState);
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("Purpose");
                    }
            }
        }

        /// <summary>
        /// Returns null for every purpose.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion
        #region IMusicManager 成员

        public IPlaylists Playlists
        {
            get
            {
                return playlists;
            }
        }

        public IAudioList Musics
        {
            get
            {
                return musicList;
            }
        }

        /// <summary>
        /// Artists, Albums and Genres are all null, so callers must check before enumerating them.
        /// </summary>
        public IAudioCategoryList Artists
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Albums
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Genres
        {
            get
            {
                return null;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return supportExtensionList;
            }

        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
        }

        /// <summary>
        /// Rises by one per OnLoadWork call, so after two loads it reads 2; the getter does not
        /// take syncRoot.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return syncVersion;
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
        /// A new parameter object is built on each read, for the Android platform.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return ZALRELIN.Conversion.EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.Android);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Read | MediaCapacitability.Write | MediaCapacitability.Clear;
            }
        }

        private void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            DataItemCommitEventHandler eventHandler = this.ContentItemCommited;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.ProgLoadFromMobile;
            }
        }

        #endregion
        public event DataItemCommitEventHandler ContentItemCommited;

        /// <summary>
        /// Whatever the previous state, the state ends as Loaded under syncRoot and syncVersion
        /// then goes up by one, so every call returns true.
        /// </summary>
        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            bool isLoaded = false;
            lock (syncRoot)
            {
                if (syncState == SyncState.Loaded)
                {
                    isLoaded = true;
                }
                else
                {
                    syncState = SyncState.Loading;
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

                syncVersion++;
            }

            return isLoaded;
        }

        #region IMobileResManager 成员

        /// <summary>
        /// Starts the task at once and returns it; callback is reached through the task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(OnLoadWork), null, callback, userState);
            task.Start();

            return task;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Tree | MobileSyncMethods.Progressive; }
        }
        #endregion
        /// <summary>
        /// Written under syncRoot by OnLoadWork; SyncState and CheckLoad read it without the lock.
        /// </summary>
        protected SyncState syncState;
        private readonly object syncRoot = new object();

        #region IMobileSync 成员

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Holds Music items. Entries come only from scan results, since both path-based Add overloads
    /// return null without adding anything.
    /// </summary>
    internal class MusicList : DataItemList<Music, IAudio>, IAudioList
    {
        public MusicList(MusicManager owner)
        {
            this.owner = owner;
        }

        public MusicManager MusicManager
        {
            get
            {
                return this.owner;
            }
        }

        private MusicManager owner = null;

        /// <summary>
        /// Each call appends a new Music, even for an Id already present. The FileName setter also
        /// fills extension, title and MIME type, and Path becomes the local copy location, the scan
        /// save path joined with the Id minus its extension, not the path on the card.
        /// </summary>
        public IScanMedia Add(ScanMedia media)
        {
            Music music = new Music(this);
            music.FileName = media.FileName;
            music.Path = Path.Combine(owner.Device.ScanSavePath, Path.GetFileNameWithoutExtension(media.Id));
            music.Id = media.Id;
            music.Size = media.Size;
            music.IsDeleted = media.IsDeleted;
            music.FileValid = media.FileValid;

            base.Add(music);
            return music;
        }

        #region IAudioList Members

        /// <summary>
        /// Returns null and adds nothing; the overload with a category does the same.
        /// </summary>
        public IAudio Add(string destFilePath)
        {
            return null;
        }

        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Matches the local Path set by Add(ScanMedia) with the string == operator; returns the
        /// first match or null.
        /// </summary>
        public IAudio Find(string path)
        {
            foreach (Music item in this)
            {
                if (item.Path == path)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// id must be a string or null, since the cast throws InvalidCastException for any other
        /// type. Compares against the scan Id and returns the first match or null.
        /// </summary>
        public IAudio Find(object id)
        {
            foreach (Music item in this)
            {
                if (item.Id == (string)id)
                {
                    return item;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// One scanned audio file. Metadata lives in a MusicRecord created by the constructor; the item
    /// also tracks its scan id and a download state that Open waits on.
    /// </summary>
    internal class Music : DataItem<Music.MusicRecord>, IAudio, IObjectIdKeyDataItem, IScanMedia
    {
        MediaAttributes attrs;
        MusicList parent;
        private string downloadId;
        private DownloadStateType downloadState;

        #region Constructor
        public Music(MusicList parent)
        {
            this.parent = parent;
            this.Record = new MusicRecord();
        }
        #endregion

        #region DataItem abstract methods

        /// <summary>
        /// Accepts changes for Added or Edited items and returns true; items in any other state are
        /// left as they are.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState tmpItemState = base.ItemState;

            if (DataItemState.Added == tmpItemState || DataItemState.Edited == tmpItemState)
            {
                AcceptChanges();
            }
            return true;
        }

        /// <summary>
        /// Completion handler: accepts changes again when the result is Successful.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Successful)
            {
                AcceptChanges();
            }
        }
        #endregion

        #region IMobileItemSync members

        /// <summary>
        /// Starts the task at once with this item as its subject, passing OnSaveWork as the work,
        /// OnSaveCompleted as the completion handler and the caller's callback as the item handler.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork),
            null, OnSaveCompleted, userState, callback, this);
            task.Start();

            return task;
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion

        #region IThumbnailMedia members

        private bool OnReadThumbnailWork(AsyncTask task, object userState)
        {
            return false;
        }

        /// <summary>
        /// Builds but does not start the task; its work, OnReadThumbnailWork, returns false without
        /// touching storage.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(new AsyncTaskWorkCallback(this.OnReadThumbnailWork), storage, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region IFileReader members

        /// <summary>
        /// Reads from Path, which for scanned items is the local copy location rather than the card
        /// path.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new ReadFileTask(this, this.Parent.MusicManager.Device, this.Path, storage, completed, userState);
        }
        #endregion
        #region IFileMedia members

        /// <summary>
        /// Only Read access is served; any other access value returns null at once, and options are
        /// ignored. For reads it blocks the caller: until the download state is Failed, it returns
        /// a stream once the state is Success and the file at Path exists, and otherwise requests a
        /// priority fetch again and sleeps 500 ms. Returns null once Failed.
        /// </summary>
        public System.IO.Stream Open(FileStreamAccess access, System.IO.FileOptions options)
        {
            if (access == FileStreamAccess.Read)
            {
                while (this.downloadState != DownloadStateType.Failed)
                {
                    if (this.DownloadLocalType == DownloadStateType.Success && System.IO.File.Exists(Path))
                    {
                        return System.IO.File.OpenRead(this.Path);
                    }
                    else
                    {
                        this.Parent.MusicManager.Device.FetchManager.AddPriorityFetchFile(this);
                        System.Threading.Thread.Sleep(500);
                    }
                }

                return null;
            }

            return null;
        }
        #endregion

        #region IAudio members

        public double Duration
        {
            get
            {
                return 0.0;
            }
        }

        public string MimeType
        {
            get { return this.Record.mimeType; }
        }

        public string Artist
        {
            get
            {
                return this.Record.artist;
            }
            set
            {
                this.Record.artist = value;
            }
        }

        public string Album
        {
            get
            {
                return this.Record.album;
            }
            set
            {
                this.Record.album = value;
            }
        }

        public string Genre
        {
            get
            {
                return this.Record.genre;
            }
            set
            {
                this.Record.genre = value;
            }
        }

        public int Year
        {
            get
            {
                return this.Record.year;
            }
            set
            {
                this.Record.year = value;
            }
        }

        public string Title
        {
            get
            {
                return this.Record.title;
            }
            set
            {
                this.Record.title = value;
            }
        }

        /// <summary>
        /// Setting the name also derives extension, title and MIME type. For song.mp3, GetExtension
        /// gives .mp3, the dot becomes a space and TrimStart drops it, leaving mp3, and the title
        /// becomes song. A name without an extension gives an empty extension; a null name throws,
        /// because GetExtension returns null and Replace is then called on it.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.Record.filename;
            }
            set
            {
                this.Record.filename = value;
                this.Record.extension = System.IO.Path.GetExtension(this.Record.filename).Replace('.', ' ').TrimStart();
                this.Record.title = System.IO.Path.GetFileNameWithoutExtension(this.Record.filename);
                this.Record.mimeType = MimeTypes.MimeTypeByExtension(this.Record.extension);
            }
        }

        /// <summary>
        /// Only the path is stored; unlike FileName, setting it updates no other field.
        /// </summary>
        public string Path
        {
            get
            {
                return this.Record.path;
            }
            set
            {
                this.Record.path = value;

            }
        }

        public string Extension
        {
            get
            {
                return this.Record.extension;
            }
        }

        public long Size
        {
            get
            {
                return this.Record.fileSize;
            }
            set
            {
                this.Record.fileSize = value;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return this.Record.addedTime;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return this.Record.modifiedTime;
            }
        }

        public StoreMedium StoreMedium
        {
            get
            {
                return this.Record.storeMedium;
            }
        }

        public MediaType MediaType
        {
            get
            {
                return Record.type;
            }
        }

        public MediaAttributes Attributes
        {
            get
            {
                return attrs;
            }
        }
        #endregion
        #region IAudioItem members

        public MediaCategoryType Category
        {
            get { return Record.category; }
        }

        #endregion

        #region IScanMedia 成员

        public string Id
        {
            get
            {
                return downloadId;
            }
            set
            {
                downloadId = value;
            }
        }

        /// <summary>
        /// Key for IObjectIdKeyDataItem: the same string Id, returned as object.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return Id;
            }
        }

        public MusicManager MusicManager
        {
            get { return parent.MusicManager; }
        }

        /// <summary>
        /// MusicManager, Get and Open all reach the device through this parent, so it must be set
        /// when they run.
        /// </summary>
        public MusicList Parent
        {
            get
            {
                return parent;
            }
            internal set
            {
                parent = value;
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
        /// Open polls this value; setting it to Success, with the file at Path present, or to
        /// Failed ends Open's wait.
        /// </summary>
        public DownloadStateType DownloadLocalType
        {
            get
            {
                return downloadState;
            }
            set
            {
                downloadState = value;
            }
        }
        #endregion

        /// <summary>
        /// One field per attribute; the defaults mark an item as audio on main storage with an
        /// undefined category and an empty MIME type.
        /// </summary>
        public class MusicRecord : DataRecord
        {
            public long id;
            public string title;
            public string filename;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string album;
            public string artist;
            public string genre;
            public int year;
            public string mimeType = string.Empty;

            public StoreMedium storeMedium = StoreMedium.Main;
            public MediaType type = MediaType.Audio;
            public MediaCategoryType category = MediaCategoryType.Undefine;

            public MusicRecord()
            {
            }

            /// <summary>
            /// Derives title, file name and extension from path: for /music/a.mp3 that gives a,
            /// a.mp3 and mp3 after the leading dot is trimmed. mimeType keeps its empty default.
            /// </summary>
            public MusicRecord(string path, long id)
            {
                this.id = id;
                this.title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.path = path;
                this.filename = System.IO.Path.GetFileName(path);
                this.extension = System.IO.Path.GetExtension(path).TrimStart(new char[] { '.' });
            }
        }
    }

    /// <summary>
    /// Thin wrapper around a List&lt;MusicCategory&gt; with no locking of its own; IsSynchronized
    /// and SyncRoot come from the list's ICollection view.
    /// </summary>
    internal class MusicCategoryList : IAudioCategoryList
    {
        private List<MusicCategory> list;

        public MusicCategoryList()
        {
            list = new List<MusicCategory>();
        }

        /// <summary>
        /// Returns the index the new item takes: on an empty list it returns 0 and Count becomes 1.
        /// </summary>
        public int Add(MusicCategory value)
        {
            int result = list.Count;
            list.Add(value);
            return result;
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// The cast throws InvalidCastException when value is a different IAudioCategory type;
        /// Contains behaves the same way.
        /// </summary>
        public void Remove(IAudioCategory value)
        {
            list.Remove((MusicCategory)value);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public IAudioCategory this[int index]
        {
            get
            {
                return (list[index]);
            }
        }

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)list).CopyTo(array, index);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return ((System.Collections.ICollection)list).GetEnumerator();
        }

        public bool Contains(IAudioCategory value)
        {
            return list.Contains((MusicCategory)value);
        }

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return ((System.Collections.ICollection)list).IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return ((System.Collections.ICollection)list).SyncRoot;
            }
        }

        /// <summary>
        /// Lookup by title is not supported.
        /// </summary>
        public IAudioCategory Find(string title)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Category with an int id and a title; the long Id required by ILongIdKeyDataItem throws, so
    /// callers must use the int Id.
    /// </summary>
    internal class MusicCategory : IAudioCategory
    {
        private int id;
        private string title;

        public MusicCategory(int id, string title)
        {
            this.id = id;
            this.title = title;
        }

        public string Title
        {
            get { return this.title; }
        }

        public int Id
        {
            get { return this.id; }
        }

        long ILongIdKeyDataItem.Id
        {
            get { throw new NotSupportedException(); }
        }
    }
}
