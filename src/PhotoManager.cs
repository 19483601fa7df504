/*
 * Manages the photo side of an SD card device: it owns the folder list, tracks a sync state and a
 * sync version, and files scanned media into the recovery folder. AddScanMedia locks the folder
 * list and then the recovery folder's items, adds the photo and raises ContentItemCommited.
 * Loading moves syncState to DataSynced and increments syncVersion. CheckLoad empties the folder
 * list whenever the state is not DataSynced, and PrepareSave chooses, by purpose, between an
 * immediate task, Load and ClearAll. The counting properties sum item counts over the folders.
 */
using System;
using System.Diagnostics;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 照片管理器
    /// </summary>
    internal class PhotoManager : IPhotoManager
    {
        /// <summary>
        /// Lock that OnLoadWork holds around each state change; SyncRoot exposes it.
        /// </summary>
        private object syncRoot = new object();
        private SDCardDevice device;
        private PhotoFolderList folderList;
        /// <summary>
        /// Extensions are written without a dot, the same form that Photo's FileName setter
        /// derives. SupportFileExtensions returns this same array instance.
        /// </summary>
        private static readonly string[] supportFileExtensions = new string[] { "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff" };
        /// <summary>
        /// Raised by one on each OnLoadWork run and never lowered in this class.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// Keeps its default value until OnLoadWork runs, and only OnLoadWork changes it in this
        /// class.
        /// </summary>
        protected SyncState syncState;


        internal PhotoManager(SDCardDevice device)
        {
            this.device = device;
            folderList = new PhotoFolderList(this);
        }

        /// <summary>
        /// 获取设备上所有的媒体文件夹
        /// </summary>
        public PhotoFolderList Folders
        {
            [DebuggerStepThrough()]
            get { return folderList; }
        }

        /// <summary>
        /// 获取设备上所有的媒体文件夹
        /// </summary>
        IPhotoFolderList IPhotoManager.Folders
        {
            [DebuggerStepThrough()]
            get { return folderList; }
        }

        /// <summary>
        /// 获取收藏夹管理器
        /// </summary>
        public IFavoriteFolders FavoriteFolders
        {
            [DebuggerStepThrough()]
            get { return null; }
        }


        public IScanMedia AddScanMedia(ScanMedia media)
        {
            // The lock order is the folder list first, then the recovery folder's items. Code that
            // takes both locks must use the same order to avoid deadlock.
            lock (this.folderList.SyncRoot)
            {
                IScanMedia item;
                // Reading RecoveryFolder creates that folder on first use, so this is also where
                // it first joins the list.
                lock (this.folderList.RecoveryFolder.Items.SyncRoot)
                {
                    item = this.folderList.RecoveryFolder.Items.Add(media);
                }
                // Raised while the folder-list lock is still held, so handlers run under it. The
                // `as Photo` cast gives back the Photo that PhotoList.Add created.
                OnContentItemCommited(new DataItemCommitEventArgs(item as Photo, DataItemState.Added));
                return item;
            }
        }

        /// <summary>
        /// 释放对象（析构函数）
        /// </summary>
        ~PhotoManager()
        {
            // The finalizer passes false; Dispose() passes true and suppresses finalization.
            Dispose(false);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        /// <param name="disposing">
        /// 说明是否是被使用者手工调用，还是被系统垃圾收集器调用
        /// <para>
        /// 如果参数为`true'，说明是被使用者手工调用释放函数
        /// </para>
        /// <para>
        /// 如果参数为`false'，说明是解构函数被调用
        /// </para>
        /// </param>
        protected void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// 检查是否需要获取设备数据
        /// </summary>
        /// <param name="purpose">
        /// 要使用数据的意图
        /// </param>
        /// <param name="completed">
        /// 异步调用时的回调函数
        /// </param>
        /// <param name="userState">
        /// 调用异步操作时的用户自定义数据
        /// </param>
        /// <returns>
        /// 异步操作的状态
        /// </returns>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // Whenever the state is not DataSynced, the folder list is emptied, which also drops
            // photos added by AddScanMedia. The method returns null in every case.
            if (syncState != SyncState.DataSynced)
            {
                this.folderList.ListClear();
            }

            return null;
        }



        /// <summary>
        /// 真正做加载工作的函数
        /// </summary>
        /// <param name="task">
        /// 加载工作的任务
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何改变
        /// </param>
        /// <returns>
        /// 是否成功加载
        /// </returns>
        private bool OnLoadWork(AsyncTask task, object userState)
        {
            bool result = false;
            lock (this.syncRoot)
            {
                // Both branches set result to true, so every run ends in DataSynced. For example,
                // starting from NotSync, the state passes through SyncingDataFromDevice to
                // DataSynced, and syncVersion goes from 0 to 1.
                if (syncState == SyncState.DataSynced)
                {
                    result = true;
                }
                else
                {
                    syncState = SyncState.SyncingDataFromDevice;
                    result = true;
                }
                if (result)
                {
                    this.syncState = SyncState.DataSynced;
                }
                else
                {
                    syncState = SyncState.NotSync;
                }
                // Incremented on every run, even when the data was already synced, so SyncVersion
                // changes with each load.
                this.syncVersion++;
            }

            return result;
        }

        /// <summary>
        /// 启动异步数据加载操作
        /// </summary>
        /// <param name="callback">
        /// 当操作全部完成或者被终止时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数
        /// </param>
        /// <returns>
        /// 所有的加载操作
        /// </returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The task is started here, so the caller receives a task that is already running.
            AsyncTask task = new AsyncTask(OnLoadWork, null, callback, userState);

            task.Start();
            return task;
        }

        /// <summary>
        /// 清空所有看片数据
        /// </summary>
        /// <param name="completed">
        /// 异步清空数据操作完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作更改传递给异步操作完成时的回调函数
        /// </param>
        /// <returns>
        /// 异步操作对象
        /// </returns>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// 准备保存看片管理器中的数据
        /// </summary>
        /// <param name="purpose">
        /// 准备数据使用的意图
        /// </param>
        /// <param name="completed">
        /// 异步准备数据操作完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Open:
                case PurposeOfPrepareSave.SyncStart:
                    // Open and SyncStart share this branch. An already synced manager gets a
                    // DummyAsyncTask created with true; otherwise a new Load is started.
                    if (this.SyncState == SyncState.DataSynced)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return Load(completed, userState);
                    }

                case PurposeOfPrepareSave.SyncEnd:
                    // ClearAll returns null, so SyncEnd yields a null task.
                    return ClearAll(completed, userState);

                default:
                    // Any other purpose value throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        /// <summary>
        /// 检查是否需要保存
        /// </summary>
        /// <param name="purpose">
        /// 保存的意图
        /// </param>
        /// <param name="completed">
        /// 异步调用时的回调函数
        /// </param>
        /// <param name="userState">
        /// 调用异步操作时的用户自定义数据
        /// </param>
        /// <returns>
        /// 异步操作的状态
        /// </returns>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// 获取同步状态
        /// </summary>
        public SyncState SyncState
        {
            [DebuggerStepThrough()]
            get { return syncState; }
        }

        /// <summary>
        /// 获取数据的更新版本号
        /// <para>
        /// 更新版本号在每一个版本中更新，其只会单调地递增，即使是自动被重新加载了也只会递增
        /// </para>
        /// </summary>
        public int SyncVersion
        {
            [DebuggerStepThrough()]
            get { return syncVersion; }
        }

        /// <summary>
        /// 获取设备支持的同步方式
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            [DebuggerStepThrough()]
            get { return MobileSyncSupports.Async; }
        }

        /// <summary>
        /// 保存配置信息
        /// <para>
        /// 本方法只会修改看片元数据属性
        /// </para>
        /// </summary>
        /// <param name="callback">
        /// 设备可以支持的保存方式
        /// </param>
        /// <param name="userState">
        /// 完成或者错误退出时的回调函数
        /// </param>
        /// <returns>
        /// 异步操作对象
        /// </returns>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// 保存配置信息
        /// <para>
        /// 本方法只会修改看片元数据属性
        /// </para>
        /// </summary>
        /// <param name="allCompleted">
        /// 所有操作完成接收的回调函数
        /// </param>
        /// <param name="itemCompleted">
        /// 每一个操作完成接收的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        private void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            // Raises the event on the calling thread, and only when at least one handler is
            // attached.
            if (ContentItemCommited != null)
                ContentItemCommited(this, e);

        }
        /// <summary>
        /// 当列表中的某项被提交时触发
        /// </summary>
        public event DataItemCommitEventHandler ContentItemCommited;
        /// <summary>
        /// 获取创建该对象的设备（把资源对象依赖到设备对象上）
        /// </summary>
        internal SDCardDevice Device
        {
            [DebuggerStepThrough()]
            get { return device; }
        }

        /// <summary>
        /// 获取同步时要锁定的对象
        /// </summary>
        public object SyncRoot
        {
            [DebuggerStepThrough()]
            get { return syncRoot; }
        }

        /// <summary>
        /// 获取照片总数
        /// </summary>
        /// <returns>
        /// 总数
        /// </returns>
        public int PhotoCount
        {
            get
            {
                int iResult = 0;
                // Sums Items.Count over every folder, including the recovery folder once it
                // exists. For example, folders holding 3 and 5 photos give 8, and the total is
                // also written to Trace.
                foreach (PhotoFolder item in folderList)
                {
                    iResult += item.Items.Count;
                }
                Trace.WriteLine(string.Format("PhotoCount = {0}", iResult));
                return iResult;

            }
        }

        /// <summary>
        /// 获取设备上资料库专辑媒体数目
        /// </summary>
        public int LibraryPhotoCount
        {
            get
            {
                int nCount = 0;
                // The count stays 0 when no folder has the Library category.
                PhotoFolder folder = this.folderList.LibraryFolder;
                if (folder != null)
                {
                    nCount = folder.Items.Count;
                }
                return nCount;
            }
        }

        /// <summary>
        /// 获取设备支持的同步方式
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            [DebuggerStepThrough()]
            get { return MobileSyncMethods.InMemory | MobileSyncMethods.Variables1;}
        }

        /// <summary>
        /// 设备支持的媒体类型
        /// </summary>
        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Rebuilt on every read from the device screen size, for images on the SD card
                // platform.
                return ZALRELIN.Conversion.EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Image, MobilePlatformID.SDCard);
            }
        }

        /// <summary>
        /// 媒体资料的特征
        /// </summary>
        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.GroupSelect | MediaCapacitability.PlaylistUpdate | MediaCapacitability.RandomPlay | MediaCapacitability.RepeatPlay | MediaCapacitability.ScrollSpeedChange;
            }
        }

        #region IMobileResLoadWay Members
        /// <summary>
        /// 设备的加载模式
        /// </summary>        
        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.NotNeedFetch; }
        }
        #endregion
    }
}
