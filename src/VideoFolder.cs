/*
 * Represents a folder of recovered videos on the local disk. It owns a VideoList of its items and
 * points back to the VideoManager that created it. Items reach their device through this folder's
 * Owner, so the owner is needed for fetching and file tasks. Accepting changes on the folder also
 * accepts them on its item list, and Save runs a task that does this for new folders.
 */
using System.IO;

using ZALRELIN.Device.Base;
using ZALRELIN.Tasks;
using System.Drawing;

namespace ZALRELIN.Device.SDCard
{
    class VideoFolder : DataItem<VideoFolder.VideoFolderRecord>, IVideoFolder
    {
        private VideoManager owner;
        private VideoList list;
        private string path;

        /// <summary>
        /// Builds a folder for a path and category with record id 0; VideoFolderList uses this
        /// constructor, including for the recovery folder.
        /// </summary>
        public VideoFolder(VideoManager owner, string path, MediaFolderCategory category)
        {
            this.owner = owner;            
            this.list = new VideoList(this);
            this.Record.Id = 0;
            this.Category = category;
            this.path = path;
        }

        /// <summary>
        /// Restores a folder from an existing record. This constructor never sets the path, so Path
        /// and Title return null for folders built this way.
        /// </summary>
        public VideoFolder(VideoManager owner, VideoFolderRecord record)
        {
            this.owner = owner;
            this.list = new VideoList(this);
            this.Record = record;
        }

        /// <summary>
        /// Cascades to the item list, so accepting a folder also accepts the changes of every video
        /// in it.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            this.list.AcceptChanges();
        }

        public VideoManager Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The interface view and the public Items property return the same VideoList instance.
        /// </summary>
        IVideoList IVideoFolder.Items
        {
            get { return this.list; }
        }

        public VideoList Items
        {
            get { return this.list; }
        }

        public object Id 
        {
            get { return this.Record.Id; }
        }

        #region ICacheContentFolder Members

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public MediaFolderCategory Category
        {
            get;set;
        }

        public MediaFolderKind Kind
        {
            get;set;
        }

        public string Path
        {
            get { return this.path; }
        }

        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        #endregion

        #region IMobileItemSync Members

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
                this.AcceptChanges();
            }
        }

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

        #region ITitledObject Members

        /// <summary>
        /// Title is the last segment of the path, so D:\scan gives scan; any value assigned to it
        /// is discarded.
        /// </summary>
        public string Title
        {
            get
            {
                return System.IO.Path.GetFileName(this.path);
            }
            set
            {                
            }
        }

        #endregion

        #region VideoFolderRecord class declare
        internal class VideoFolderRecord : DataRecord
        {
            public long Id { get; set; }
        }
        #endregion
    }

}
