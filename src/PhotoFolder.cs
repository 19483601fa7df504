using System;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 本地相册
    /// </summary>
    internal class PhotoFolder : DataItem<PhotoFolder.FolderRecord>, IPhotoFolder
    {
        /// <summary>
        /// 专辑下的照片列表
        /// </summary>
        private PhotoList photos;

        /// <summary>
        /// Manager that created this folder; photos reach the device through it.
        /// </summary>
        private PhotoManager owner;
        private MediaAttributes attributes;
        private string path = "";
        private string title = "";
        private MediaFolderCategory category;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的看片管理器
        /// </param>
        /// <param name="path">
        /// 媒体文件夹的路径
        /// </param>
        /// <param name="category">
        /// 媒体文件夹类型
        /// </param>
        /// <param name="attributes">
        /// 媒体文件夹的属性
        /// </param>
        internal PhotoFolder(PhotoManager owner, string path, MediaFolderCategory category, MediaAttributes attributes)
        {
            this.owner = owner;
            this.path = path;
            this.category = category;
            // Subscribing to the photo list makes adds and removes mark the folder as modified.
            photos = new PhotoList(this);
            ((DataItemListInternal)photos).ItemChanged += new DataItemChangeEventHandler(photos_ItemChanged);
            // Every folder starts with NewAdded set, until ResetNewAdded clears it.
            this.attributes = attributes | MediaAttributes.NewAdded;
        }

        internal void Assign(int id)
        {
        }

        /// <summary>
        /// Only structural changes count. Only a committed folder is marked modified; a folder that
        /// is already new or modified stays in its state.
        /// </summary>
        private void photos_ItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Cleared:
                case DataItemAction.Remove:
                case DataItemAction.RemoveAt:
                    if (this.ItemState == DataItemState.Commited)
                        this.SetModified();
                    break;
            }
        }

        /// <summary>
        /// 重设新增加的标记
        /// </summary>
        internal void ResetNewAdded()
        {
            attributes &= ~MediaAttributes.NewAdded;
        }

        /// <summary>
        /// 获取创建自己的照片对象
        /// </summary>
        public PhotoManager PhotoManager
        {
            [DebuggerStepThrough()]
            get { return owner; }
        }

        /// <summary>
        /// 获取媒体目录类型
        /// </summary>
        public MediaFolderCategory Category
        {
            [DebuggerStepThrough()]
            get { return category; }
        }

        /// <summary>
        /// 获取本地媒体类型
        /// </summary>
        public MediaFolderKind Kind
        {
            [DebuggerStepThrough()]
            get { return MediaFolderKind.User; }
        }

        /// <summary>
        /// 获取目录属性
        /// </summary>
        public MediaAttributes Attributes
        {
            [DebuggerStepThrough()]
            get { return attributes; }
        }

        /// <summary>
        /// 获取当前文件夹下的照片列表
        /// </summary>
        /// <remarks>
        /// 可以使用方法
        /// <see cref="AcceptChanges"/>
        /// 来使设备上的媒体文件夹和本地的媒体文件夹保持一致
        /// <para>本方法返回很方便，但可能存在代价比较高昂</para>
        /// </remarks>
        public PhotoList Items
        {
            [DebuggerStepThrough()]
            get { return photos; }
        }

        /// <summary>
        /// 获取当前文件夹下的图片列表
        /// </summary>
        /// <remarks>
        /// 可以使用方法
        /// <see cref="AcceptChanges"/>
        /// 来使设备上的媒体文件夹和本地的媒体文件夹保持一致
        /// <para>本方法返回很方便，但可能存在代价比较高昂</para>
        /// </remarks>
        IPhotoList IPhotoFolder.Items
        {
            [DebuggerStepThrough()]
            get { return photos; }
        }

        object IObjectIdKeyDataItem.Id
        {
            [DebuggerStepThrough()]
            get { return this.Id; }
        }

        /// <summary>
        /// 官网路径文件夹对应着唯一的ID
        /// </summary>
        public string Id
        {
            // Every folder reports the same empty id; Photo.FolderId returns it.
            [DebuggerStepThrough()]
            get { return ""; }
        }

        /// <summary>
        /// 媒体文件夹的标题
        /// </summary>
        /// <remarks>
        /// 取自文件夹路径中的名字
        /// </remarks>
        public string Title
        {
            [DebuggerStepThrough()]
            set
            {
                // The getter always derives the title from the path, so the stored title field
                // never shows through Title.
                if (Title != value)
                {
                    title = value;
                }
            }
            get
            {
                // For example, a path ending in Camera gives Camera. A path ending in a separator
                // gives an empty string.
                return System.IO.Path.GetFileName(path);
            }
        }

        /// <summary>
        /// 获取文件夹所在的路径
        /// </summary>
        public string Path
        {
            [DebuggerStepThrough()]
            get { return path; }
        }



        /// <summary>
        /// 同步数据的事件
        /// </summary>
        public event SyncItemCompletedHandler SyncItem
        {
            // Handlers are discarded, so this event never fires.
            add { }
            remove { }
        }

        /// <summary>
        /// 获取对应着本地文件夹封面的缩略图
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
            throw new NotSupportedException();
        }

        /// <summary>
        /// 设置缩略图
        /// </summary>
        /// <param name="provider">
        /// 缩略图。一般是.jpg文件
        /// </param>
        /// <param name="completed">
        /// 异步设置缩略图操作完成时的回调函数
        /// </param>
        /// <param name="userState">
        /// 用户自定义参数，不作任何修改的传递给回调函数
        /// </param>
        /// <returns>
        /// 异步操作控制器
        /// </returns>
        public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
        {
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
            // Only a Modified folder is accepted; Added or Commited folders are left as they are.
            DataItemState state = this.ItemState;
            if (state == DataItemState.Modified)
            {
                this.AcceptChanges();
            }
            return true;
        }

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
            // Started at once; callers must not start it again.
            SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
            task.Start();
            return task;
        }

        /// <summary>
        /// 本地媒体文件夹的记录
        /// </summary>
        public class FolderRecord : DataRecord
        {
            public int id;
            public string title;
            public MediaFolderCategory category;

            public void From(int id, string title, MediaFolderCategory category)
            {
                this.id = id;
                this.title = title;
                this.category = category;
            }
        }
    }
}
