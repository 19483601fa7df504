/*
 * Holds the photo folders of one PhotoManager and finds them by path, ignoring case. Add returns
 * the existing folder for a path, or creates, appends and commits a new one. CameraFolder and
 * LibraryFolder return the first folder of their category. RecoveryFolder is created on first use
 * at the device's ScanSavePath, and PhotoManager.AddScanMedia puts scanned photos into it.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 存储在设备上本地照片文件
    /// </summary>
    internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
    {
        private PhotoManager owner;
        /// <summary>
        /// Cached after the first read of RecoveryFolder; later reads return this same instance.
        /// </summary>
        private PhotoFolder recoveryFolder;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="owner">
        /// 创建它的看片管理器
        /// </param>
        internal PhotoFolderList(PhotoManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// 在设备上增加媒体的同时添加一个新媒体文件夹
        /// </summary>
        /// <param name="path">
        /// 设备上需要把媒体加到的路径
        /// </param>
        /// <param name="category">
        /// 媒体文件夹类型
        /// </param>
        public IPhotoFolder Add(string path, MediaFolderCategory category)
        {
            // An existing folder is returned unchanged, even when its category differs from the
            // one passed.
            PhotoFolder folder = this.Find(path);
            if (folder == null)
            {
                // Addition binds tighter than |, so 128 is added to WriteProtected's value before
                // Readable, FrequenceCopy and NewAdded are OR-ed in. The PhotoFolder constructor
                // ORs NewAdded in again.
                folder = new PhotoFolder(owner, path, category, (MediaAttributes)(128 + (int)MediaAttributes.WriteProtected | (int)MediaAttributes.Readable | (int)MediaAttributes.FrequenceCopy | (int)MediaAttributes.NewAdded));
                Add(folder);
                // Commits the list straight after the append.
                AcceptChanges();
            }
            return folder;
        }

        /// <summary>
        /// 获取相机胶卷文件夹
        /// </summary>
        public PhotoFolder CameraFolder
        {
            get
            {
                foreach (PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.CameraRoll)
                        return folder;
                }
                return null;
            }
        }

        /// <summary>
        /// 回收文件夹
        /// </summary>
        public PhotoFolder RecoveryFolder
        {
            get
            {
                // AddScanMedia reads this property while it holds folderList.SyncRoot.
                if (recoveryFolder == null)
                {
                    // 如果没有创建回收文件夹，自动创建它
                    recoveryFolder = new PhotoFolder(owner, owner.Device.ScanSavePath, MediaFolderCategory.Recovery, MediaAttributes.None);
                    // Appends through ListAdd rather than Add, then commits the folder itself.
                    ListAdd(recoveryFolder);
                    recoveryFolder.AcceptChanges();
                }
                return recoveryFolder;
            }
        }

        /// <summary>
        /// 相机胶卷文件夹
        /// </summary>
        IPhotoFolder IPhotoFolderList.CameraFolder
        {
            get { return this.CameraFolder; }
        }

        /// <summary>
        /// 获取资料库文件夹
        /// </summary>
        public PhotoFolder LibraryFolder
        {
            get
            {
                foreach (PhotoFolder folder in this)
                {
                    if (folder.Category == MediaFolderCategory.Library)
                        return folder;
                }
                return null;
            }
        }

        /// <summary>
        /// 在媒体文件夹列表中根据指定的路径查找媒体文件夹
        /// </summary>
        /// <param name="path">
        /// 媒体文件夹路径（不区分大小写）
        /// </param>
        /// <returns>
        /// 如果有，则返回它，否则返回空引用
        /// </returns>
        public PhotoFolder Find(string path)
        {
            foreach (PhotoFolder folder in this)
            {
                // Case-insensitive compare, so "C:\Scan" matches "c:\scan". The first match in
                // list order wins.
                if (string.Compare(folder.Path, path, true) == 0)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// 在媒体文件夹列表中根据指定的路径查找媒体文件夹
        /// </summary>
        /// <param name="path">
        /// 媒体文件夹路径（不区分大小写）
        /// </param>
        /// <returns>
        /// 如果有，则返回它，否则返回空引用
        /// </returns>
        IPhotoFolder IPhotoFolderList.Find(string path)
        {
            return this.Find(path);
        }
    }
}
