using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 本地播放列表列表
    /// </summary>
    internal class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists
    {
        /// <summary>
        /// Music manager that created this list; returned unchanged by MusicManager.
        /// </summary>
        private MusicManager owner;
        protected SyncState syncState;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的音乐管理器
        /// </param>
        public Playlists(MusicManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// 获取播放列表所在的管理器
        /// </summary>
        public MusicManager MusicManager
        {
            [DebuggerStepThrough()]
            get { return owner; }
        }

        /// <summary>
        /// 获取进度状态
        /// </summary>
        public SyncState SyncState
        {
            [DebuggerStepThrough()]
            get { return syncState; }
        }

        /// <summary>
        /// 获取设备支持的同步方式
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            [DebuggerStepThrough()]
            get { return MobileSyncSupports.Async | MobileSyncSupports.Sync; }
        }

        /// <summary>
        /// The id is cast to string, so a non-string id throws InvalidCastException instead of
        /// returning null.
        /// </summary>
        IPlaylist IPlaylists.Find(object id)
        {
            return this.Find((string)id);
        }

        /// <summary>
        /// 通过播放列表ID查找播放列表
        /// </summary>
        /// <param name="id">
        /// 播放列表ID
        /// </param>
        /// <returns>
        /// 如果列表中存在有指定ID的播放列表则返回它，否则返回空引用
        /// </returns>
        public Playlist Find(string id)
        {
            // Linear scan using string equality; the first match wins, and a null id matches a
            // playlist whose Id is still null.
            foreach (Playlist item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// 获取设备支持的同步方法
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            [DebuggerStepThrough()]
            get { return MobileSyncMethods.InMemory; }
        }

        /// <summary>
        /// 在播放列表中添加一个新的播放列表
        /// </summary>
        /// <param name="name">
        /// 播放列表名
        /// </param>
        /// <returns>
        /// 播放列表对象
        /// </returns>
        public IPlaylist Add(string name)
        {
            // Titles act as a key here. Adding an existing name returns that playlist instead of
            // creating a second one. The comparison is ordinal and case-sensitive.
            foreach (IPlaylist item in this)
            {
                if (item.Title == name)
                    return item;
            }

            // A new named playlist is added and the whole list is accepted at once, so it counts
            // as committed straight away.
            Playlist pl = new Playlist(this, name);
            this.Add(pl);
            AcceptChanges();
            return pl;
        }

        /// <summary>
        /// 在播放列表中添加一个没有名字（由用户使用时Windows Media Center为它指定名字）的播放列表
        /// </summary>
        /// <returns>
        /// 播放列表对象
        /// </returns>
        public IPlaylist Add()
        {
            // Unlike the named overload, this one does not call AcceptChanges, so the list keeps
            // the pending change.
            Playlist pl = new Playlist(this);
            this.Add(pl);
            return pl;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="allCompleted">
        /// 整个操作完成时的回调函数
        /// </param>
        /// <param name="itemCompleted">
        /// 每一步操作完成的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            // The per-item callback is dropped; only overall completion is reported.
            return this.Save(allCompleted, userState);
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="completed">
        /// 保存数据操作完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            // The task is returned unstarted; the caller must start it.
            return new AsyncTask(OnBatchSave, null, completed, userState);
        }

        /// <summary>
        /// Saves the playlists one at a time, waiting for each before the next. It always reports
        /// success, whatever each save did.
        /// </summary>
        private bool OnBatchSave(AsyncTask task, object userState)
        {
            foreach (Playlist pl in this)
            {
                // 因为同步方式为`InMemory',不用担心它会线程切换
                pl.Save(null, null).WaitDone();
            }
            return true;
        }

        /// <summary>
        /// 真正做加载工作的函数
        /// </summary>
        /// <param name="task">
        /// 加载播放列表工作项对应的任务
        /// </param>
        /// <param name="userState">
        /// 用户参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 加载成功返回`true'，否则返回`false'
        /// </returns>
        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            // The list is emptied before loading, so playlists created earlier in memory are
            // dropped and the loop below runs over an empty list.
            this.ListClear();
            syncState = SyncState.SyncingDataFromDevice;
            // The lock keeps the enumeration and the acceptance from interleaving with other code
            // that locks on this list.
            lock (this)
            {
                foreach (Playlist pl in this)
                {
                    pl.AcceptChanges();
                }
                AcceptChanges();
            }
            syncState = SyncState.DataSynced;
            return true;
        }

        /// <summary>
        /// 启动加载播放列表工作项
        /// </summary>
        /// <param name="callback">
        /// 加载播放列表工作完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 控制这个工作的对象
        /// </returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Returned unstarted, unlike PhotoManager.Load, which starts its task itself.
            return new AsyncTask(this.OnLoadWork, null, callback, userState);
        }
    }
}
