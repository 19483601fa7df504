/*
 * Keeps the video manager's folders, looks them up by path or by category, and creates them on
 * demand. The recovery folder, built on the device's scan save path, is created lazily on first
 * access and is where VideoManager places scanned media.
 */
using System;

using ZALRELIN.Device.Base;


namespace ZALRELIN.Device.SDCard
{
    class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
        private VideoManager owner;
        private VideoFolder recoveryFolder;

        public VideoFolderList(VideoManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns the existing folder when one has the same path, ignoring case, so a repeated
        /// path does not create a second folder. The existing folder keeps its category even if a
        /// different one is passed.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            VideoFolder result = (VideoFolder)this.Find(path);
            if (result == null)
            {
                result = new VideoFolder(this.owner, path, category);
                this.Add(result);
                this.AcceptChanges();
            }
            return result;
        }

        public IVideoFolder Find(string path)
        {
            foreach (IVideoFolder folder in this)
            {
                if (string.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Returns the first folder in list order that has the given category, or null when no
        /// folder has it.
        /// </summary>
        public VideoFolder Find(MediaFolderCategory category)
        {
            foreach (VideoFolder folder in this)
            {
                if (folder.Category == category)
                    return folder;
            }
            return null;
        }

        public IVideoFolder CameraFolder
        {
            get
            {
                return null;
            }
        }

        public VideoFolder RecoveryFolder
        {
            get
            {
                // Created once and cached in the field, so later calls return the same instance.
                if (this.recoveryFolder == null)
                {
                    this.recoveryFolder = new VideoFolder(this.owner,
                                        this.owner.Device.ScanSavePath, 
                                        MediaFolderCategory.Recovery);
                    this.ListAdd(this.recoveryFolder);
                    this.recoveryFolder.AcceptChanges();
                }
                return this.recoveryFolder;
            }
        }
    }
}
