using System;
using System.Diagnostics;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 本地播放列表
    /// </summary>
    internal class Playlist : DataItem<Playlist.ListRecord>, IPlaylist
    {
        /// <summary>
        /// Items owned by this playlist; adding through them sets the need-save flag below.
        /// </summary>
        private PlaylistItems items;
        private Playlists parent;
        /// <summary>
        /// Set by the named constructor and by setNeedSave; cleared only by OnSaveWork.
        /// </summary>
        private bool needSave;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的播放列表列表
        /// </param>
        public Playlist(Playlists owner)
        {
            // Unnamed playlist: no need-save flag, so saving it does not call AcceptChanges in
            // OnSaveWork.
            parent = owner;
            items = new PlaylistItems(this);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的播放列表列表
        /// </param>
        /// <param name="name">
        /// 播放列表名
        /// </param>
        public Playlist(Playlists owner, string name)
        {
            parent = owner;
            items = new PlaylistItems(this);
            // The id stays null until assigned through Id, so Playlists.Find(null) matches it.
            Record.id = null;
            Record.name = name;
            // Marks the playlist so that the first Save commits it.
            needSave = true;
        }

        /// <summary>
        /// Boxed string Id for keyed lookups; null while unassigned.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {
            [DebuggerStepThrough()]
            get { return this.Id; }
        }

        /// <summary>
        /// 获取标识当前列表的唯一ID
        /// </summary>
        public string Id
        {
            [DebuggerStepThrough()]
            get { return this.Record.id; }
            [DebuggerStepThrough()]
            set { this.Record.id = value; }
        }

        /// <summary>
        /// 获取播放列表名
        /// </summary>
        public string Title
        {
            [DebuggerStepThrough()]
            get { return this.Record.name; }
            [DebuggerStepThrough()]
            set { this.Record.name = value; }
        }

        /// <summary>
        /// 获取当前列表的文件夹类别
        /// </summary>
        public MediaFolderKind Kind
        {
            [DebuggerStepThrough()]
            get { return MediaFolderKind.User; }
        }

        /// <summary>
        /// 获取播放列表类型
        /// </summary>
        public PlaylistType Type
        {
            [DebuggerStepThrough()]
            get { return PlaylistType.Normal; }
        }

        /// <summary>
        /// 获取列表属性
        /// </summary>
        public MediaAttributes Attributes
        {
            [DebuggerStepThrough()]
            get { return MediaAttributes.None; }
        }

        /// <summary>
        /// 获取列表目录类型
        /// </summary>
        public MediaFolderCategory Category
        {
            [DebuggerStepThrough()]
            get { return MediaFolderCategory.Playlist; }
        }

        /// <summary>
        /// 获取当前列表中包含的媒体
        /// </summary>
        IPlaylistItems IPlaylist.Items
        {
            [DebuggerStepThrough()]
            get { return items; }
        }

        /// <summary>
        /// 获取列表中包含的媒体文件
        /// </summary>
        public PlaylistItems Items
        {
            [DebuggerStepThrough()]
            get { return items; }
        }

        /// <summary>
        /// 获取对应着封面的缩略图
        /// </summary>
        /// <param name="storage">
        /// 接受数据的对象
        /// </param>
        /// <param name="resolution">
        /// 分辨率（图象的长宽）
        /// </param>
        /// <param name="completed">
        /// 读取缩略图完成后回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何改变的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // Playlist covers are not supported; callers must not request them.
            throw new NotSupportedException();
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
            // The flag is cleared before AcceptChanges, so a second save without new changes does
            // nothing here.
            if (needSave)
            {
                needSave = false;
                base.AcceptChanges();
            }
            return true;
        }

        /// <summary>
        /// On an Ok result the playlist is accepted again, so it ends committed even when the flag
        /// was already clear.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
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
            // Unstarted task; Playlists.OnBatchSave waits on it with WaitDone.
            return new SyncItemAsyncTask(this.OnSaveWork, null, OnSaveCompleted, userState, callback, this);
        }

        /// <summary>
        /// 同步列表是否是一个智能播放列表
        /// </summary>
        public bool IsSmart
        {
            // These IPlaylist members throw NotSupportedException on read, so generic callers must
            // not read them for this device.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取一个值，该值表示一个播放列表文件夹是否是另一个播放列表文件夹的组成部分
        /// </summary>
        public bool IsFolder
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 是否通知设备当前的所有列表是随机播放的
        /// </summary>
        public bool Shuffled
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取列表中的媒体是否随机播放
        /// </summary>
        public bool ShuffleItems
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 播放列表所在的上级文件夹ID
        /// </summary>
        public object ParentId
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取列表播放的顺序
        /// </summary>
        public int PlayOrder
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取增加时间时间
        /// </summary>
        public DateTime AddedTime
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取对象最近被修改时间
        /// </summary>
        public DateTime ModifiedTime
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取播放列表智能播放匹配标准
        /// </summary>
        public byte[] SmartCriteria
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取播放列表智能播放列表匹配信息
        /// </summary>
        public byte[] SmartInfo
        {
            get { throw new NotSupportedException(); }
        }


        /// <summary>
        /// 获取当前播放列表是否是与Apple Music 关联
        /// </summary>
        public bool IsAppleMusic
        {
            // Playlists on this device never report a link to Apple Music.
            [DebuggerStepThrough]
            get { return false; }
        }

        /// <summary>
        /// 获取当前播放列表是否有任何改变
        /// </summary>
        public bool IsNeedSave
        {
            get
            {
                return needSave;
            }
        }

        /// <summary>
        /// 标记当前播放列表有改变
        /// </summary>
        public void setNeedSave()
        {
            // Called by PlaylistItems when an item is added, so the next Save commits the
            // playlist.
            needSave = true;
        }



        /// <summary>
        /// 播放列表在数据库中的记录
        /// </summary>
        public class ListRecord : DataRecord
        {
            public string id;
            public string name;
        }
    }
}
