/*
 * Manages the recovered-video collection of an SD card device. It owns the folder list, tracks a
 * load state with a version counter, and reports the formats and capabilities it offers. Scanned
 * media enter through AddScanMedia, which places each one in the recovery folder and raises
 * ContentItemCommited. Load starts a task that runs OnLoadWork, which updates the state under a
 * private lock. PrepareSave chooses between a finished dummy task, a load and ClearAll, depending
 * on the purpose.
 */
using System;
using System.Diagnostics;

using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Tasks;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.SDCard
{
    class VideoManager : IVideoManager, ZALRELIN.Device.IVideoManager
    {
        private SDCardDevice device;
        private VideoFolderList folderList;
        private int syncVersion = 0;
        protected SyncState syncState;
        /// <summary>
        /// Extensions are listed without a leading dot, the same form that Video.FileName derives.
        /// </summary>
        private string[] supportExtensionList = new string[] 
        {
            "mp4", "3gp", "3g2", "avi", "wmv", "m4v",
        };
        /// <summary>
        /// Held by OnLoadWork while it changes syncState and syncVersion; it is separate from the
        /// folder list's own SyncRoot.
        /// </summary>
        private object syncRoot = new object();

        public VideoManager(SDCardDevice device)
        {
            this.device = device;
            this.folderList = new VideoFolderList(this);
        }

        /// <summary>
        /// Takes the folder list's lock first, then the recovery folder's item lock. Any other code
        /// holding both must take them in this same order, or the two can deadlock. The commit
        /// event is raised with the item marked Unchanged, after the inner lock is released but
        /// while the outer one is still held.
        /// </summary>
        public IScanMedia AddScanMedia(ScanMedia media)
        {
            Video result;
            lock (this.folderList.SyncRoot)
            {
                // Reading RecoveryFolder may create that folder and add it to the list; this
                // happens inside the list lock.
                lock (this.folderList.RecoveryFolder.Items.SyncRoot)
                {
                    result = (Video)this.folderList.RecoveryFolder.Items.Add(media);
                }
                this.OnContentItemCommited(
                    new DataItemCommitEventArgs(result, DataItemState.Unchanged));
            }
            return result;
        }

        /// <summary>
        /// 文件夹列表
        /// </summary>
        public virtual IVideoFolderList Folders
        {
            get
            {
                return this.folderList;
            }
        }

        /// <summary>
        /// 获取视频数目
        /// </summary>
        public virtual int VideoCount
        {
            get
            {
                int count = 0;
                // Sums item counts across all folders without taking a lock, and writes the total
                // to the trace output on each read.
                foreach (VideoFolder folder in this.folderList)
                {
                    count += folder.Items.Count;
                }
                Trace.WriteLine(string.Format("VideoCount = {0}", count));
                return count;
            }
        }

        public SDCardDevice Device
        {
            get { return this.device; }
        }

        /// <summary>
        /// 未装载时清空视频列表
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose,
                                    SyncCompletedHandler completed, 
                                    object userState)
        {
            // Clears for any state other than Loaded; no task is returned, so the caller gets null
            // whatever the state.
            if (this.syncState != SyncState.Loaded)
            {
                this.folderList.ListClear();
            }

            return null;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, 
                                        SyncCompletedHandler completed, 
                                        object userState)
        {
            // Save and MassStorage need the list loaded: a manager already Loaded gets a dummy
            // task created with true, otherwise a fresh Load is started. Sync goes to ClearAll,
            // and any other value throws ArgumentOutOfRangeException.
            if (purpose        == PurposeOfPrepareSave.Save
                || purpose == PurposeOfPrepareSave.MassStorage)
            {
                if (this.SyncState == SyncState.Loaded)
                    return new DummyAsyncTask(true, completed, userState);
                else
                    return this.Load(completed, userState);
            }
            else if (purpose == PurposeOfPrepareSave.Sync)
            {
                return this.ClearAll(completed, userState);
            }
            else
                throw new System.ArgumentOutOfRangeException("Purpose");
        }        

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Sumcheck; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 视频格式文件扩展名
        /// </summary>
        public string[] SupportFileExtensions
        {
            // Returns the same array instance on every call, so a caller that changes an element
            // changes the list the manager reports.
            get { return this.supportExtensionList; }
        }

        /// <summary>
        /// 视频资源管理类同步状态
        /// </summary>
        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        /// <summary>
        /// 当前视频资源管理类同步状态的版本号
        /// </summary>
        public int SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Save; }
        }


        public IEncodeParams EncodeParams
        {
            get
            {
                // Built anew on each read from the device's current screen size.
                return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, 
                                            MediaType.Video,
                                            MobilePlatformID.SDCard);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Add | 
                       MediaCapacitability.Remove | 
                       MediaCapacitability.Encode | 
                       MediaCapacitability.GetThumbnail;
            }
        }        

        public MobileResLoadWays LoadWays
        {
	        get { return MobileResLoadWays.Progressive;}
        }

        public event DataItemCommitEventHandler ContentItemCommited;

        private void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            if (this.ContentItemCommited != null)
                this.ContentItemCommited(this, e);
        }
        #region Load method

        /// <summary>
        /// 装载视频的工作函数
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            // Runs on the task started by Load. The state change and the syncVersion increment
            // happen together under syncRoot, so each run raises the version by one.
            bool isLoaded = false;

            lock (this.syncRoot)
            {
                if (this.syncState == SyncState.Loaded)
                    isLoaded = true;
                else
                    this.syncState = SyncState.Loading;
                isLoaded = true;

                if (isLoaded)
                    this.syncState = SyncState.Loaded;
                else
                    this.syncState = SyncState.Failed;

                this.syncVersion++;                
            }

            return isLoaded;
        }

        /// <summary>
        /// 装载视频列表
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Creates the load task around OnLoadWork, passing null for the second callback slot,
            // and starts it before returning it.
            AsyncTask task = new AsyncTask(
                                        this.OnLoadWork, 
                                        null, 
                                        callback, 
                                        userState);
            task.Start();                     
            return task;            
        }

        #endregion
    }
}
