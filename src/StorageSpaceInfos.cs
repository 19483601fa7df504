/*
 * Reports free and total space for the device's three storage areas by measuring the local drive
 * that holds the scan save folder. The constructor builds the three StorageSpaceInfo entries once.
 * OnLoad, which overrides the base class's load step, fills them in, and FindBackupDrive maps the
 * save path to a drive. Because only one drive is measured, Memory, Card and ExternalCard carry
 * identical figures after a successful load.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.SDCard
{
    internal class StorageSpaceInfos : Base.ReadSync, IStorageSpaceInfos
    {
        private SDCardDevice device;

        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo externalCard;

        public StorageSpaceInfos(SDCardDevice device)
            : base()
        {
            this.device = device;
            this.memory = new StorageSpaceInfo(StoreMedium.Memory,
                                        "Phone");
            this.card = new StorageSpaceInfo(StoreMedium.Card,
                                        "Card");
            this.externalCard = new StorageSpaceInfo(StoreMedium.ExternalCard,
                                        "ExternalCard");           
        }

        private void OnMountedChanged()
        {
            EventHandler handler = MountedChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false without touching the entries when the drive is not ready, so figures from
        /// any earlier load remain. Example: a drive with TotalSize 500 GB and 120 GB free gives
        /// each entry Available 120 GB, Total 500 GB and Used 380 GB.
        /// </summary>
        protected override bool OnLoad(Tasks.AsyncTask task, object userState)
        {
            bool result = false;

            // ScanSavePath is treated as a file path, so the drive search starts at its containing
            // folder rather than at the path itself.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(this.device.ScanSavePath);
            System.IO.DriveInfo driveInfo = FindBackupDrive(fileInfo.Directory);
            if (driveInfo.IsReady)
            {
                this.card.Available = driveInfo.AvailableFreeSpace;
                this.card.Total = driveInfo.TotalSize;
                this.card.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;

                this.memory.Available = driveInfo.AvailableFreeSpace;
                this.memory.Total = driveInfo.TotalSize;
                this.memory.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;

                this.externalCard.Available = driveInfo.AvailableFreeSpace;
                this.externalCard.Total = driveInfo.TotalSize;
                this.externalCard.Used = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Walks from the folder up through its parents and returns the first one whose full name
        /// equals a drive's root name. Example: D:\scan\videos is checked, then D:\scan, then D:\,
        /// which matches the drive named D:\. The dictionary lookup is exact and case-sensitive.
        /// </summary>
        private static System.IO.DriveInfo FindBackupDrive(System.IO.DirectoryInfo dirInfo)
        {
            System.IO.DriveInfo driveInfo = null;
            var drives = new Dictionary<string, System.IO.DriveInfo>();
            foreach (var info in System.IO.DriveInfo.GetDrives())
            {
                // Uses indexer assignment rather than Add, so a repeated drive name replaces the
                // earlier entry instead of throwing.
                drives[info.Name] = info;
            }
            System.IO.DirectoryInfo curDir = dirInfo;
            while (curDir != null)
            {
                if (drives.TryGetValue(curDir.FullName, out driveInfo))
                    break;
                curDir = curDir.Parent;
            }
            // When no drive matched, the loop has walked past the root, so the fallback takes the
            // root of the folder it started from.
            if (driveInfo == null)
                driveInfo = new System.IO.DriveInfo(dirInfo.Root.Name);
            return driveInfo;
        }

        public IStorageSpaceInfo Memory
        {
	        get { return this.memory; }
        }

        public IStorageSpaceInfo Card
        {
	        get { return this.card; }
        }

        public IStorageSpaceInfo ExternalCard
        {
	        get { return this.externalCard; }
        }

        public event EventHandler MountedChanged;
    }
}
