/*
 * Tracks removable drives by polling WMI every second and keeps a shared list of their root paths,
 * such as "F:\". The static constructor fills the list once; each timer tick compares a fresh
 * query with it, adds or drops entries and raises SDCardInserted or SDCardRemoved for each.
 * GetSDCardDevice builds an SDCardDevice for a chosen drive and scan type and makes it the current
 * one. SDCardDeviceInfo gives such a device its name and platform, and RecoveryManager answers raw
 * scans with the device's scan task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Timers;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.SDCard
{
    public static class SDCardDeviceManager
    {
        /// <summary>
        /// The first list is taken without raising events, so cards already present are not
        /// reported as inserted; if this query fails the list starts empty, and the first
        /// successful tick reports every present card as inserted.
        /// </summary>
        static SDCardDeviceManager()
        {
            sdCards = GetSDCardList() ?? new List<string>();

            // The timer fires every 1000 ms on a thread-pool thread, so both events are raised off
            // the caller's thread.
            tmrCheck = new Timer(1000);
            tmrCheck.Elapsed += new ElapsedEventHandler(tmrCheck_Elapsed);
            tmrCheck.Enabled = true;
        }
        static void tmrCheck_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<string> tmpSDCardList = GetSDCardList();
            // A failed WMI query gives null, and the tick is skipped instead of reporting the
            // present cards as removed.
            if (tmpSDCardList == null)
            {
                return;
            }

            // Ticks can overlap when the query outlasts the interval, so one at a time changes
            // the list.
            lock (sdCards)
            {
                // Only a change in count is acted on: with 1 card known and 2 found, the new one
                // is appended and announced; with 2 known and 1 found, the missing one is removed
                // and announced.
                if (tmpSDCardList.Count != sdCards.Count)
                {
                    if (tmpSDCardList.Count > sdCards.Count)
                    {
                        foreach (string tmpSD in tmpSDCardList)
                        {
                            if (sdCards.IndexOf(tmpSD) == -1)
                            {
                                sdCards.Add(tmpSD);

                                if (SDCardInserted != null)
                                {
                                    SDCardInserted(tmpSD);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Iterates a copy, because removing from the list while enumerating it
                        // would throw.
                        foreach (string tmpSD in sdCards.ToArray())
                        {
                            if (!tmpSDCardList.Contains(tmpSD))
                            {
                                sdCards.Remove(tmpSD);

                                if (SDCardRemoved != null)
                                {
                                    SDCardRemoved(tmpSD);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取当前连接的SDCard列表 eg：F:\
        /// </summary>
        /// <returns></returns>
        static List<string> GetSDCardList()
        {
            List<string> cards = new List<string>();

            try
            {
                //查找系统中的移动硬盘盘符
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                // Only drives whose MediaType is exactly "Removable Media" count, and a null
                // MediaType is skipped; each such drive is followed to its partitions, then to
                // their logical disks.
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if (mo.Properties["MediaType"].Value != null)
                    {
                        if (mo.Properties["MediaType"].Value.ToString() == "Removable Media")
                        {
                            foreach (ManagementObject partition in mo.GetRelated("Win32_DiskPartition"))
                            {
                                foreach (ManagementObject disk in partition.GetRelated("Win32_LogicalDisk"))
                                {
                                    // A logical disk named "F:" becomes "F:\"; a drive with two
                                    // mounted partitions adds two entries.
                                    cards.Add(disk.Properties["Name"].Value.ToString() + "\\");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On a WMI failure, returns null rather than the drives collected so far, which
                // can be an empty or partial list.
                return null;
            }

            return cards;
        }

        public static event SDCardListChangedEventHandler SDCardInserted;
        public static event SDCardListChangedEventHandler SDCardRemoved;

        public static IMobileDevice GetSDCardDevice(string driveName, ScanRecoverType scanType)
        {
            // The new device is built before the previous current one is disposed, and the
            // previous one is disposed even when it is for the same drive.
            SDCardDevice dev = new SDCardDevice(driveName);
            dev.ScanType = scanType;

            if (curSDCardDevice != null) { curSDCardDevice.Dispose(); }
            curSDCardDevice = dev;
            return dev;
        }

        public static List<string> SDCards
        {
            get
            {
                return sdCards;
            }
        }

        static List<string> sdCards;
        static Timer tmrCheck;
        static SDCardDevice curSDCardDevice;
        public static IMobileDevice CurrentSDCardDevice
        {
            get
            {
                return curSDCardDevice;
            }
        }
    }

    internal class SDCardDeviceInfo : DeviceInfo
    {
        string driveName;
        public SDCardDeviceInfo(IDeviceBaseInfo baseInfo, string driveName)
            : base(baseInfo)
        {
            this.driveName = driveName;
            this.Model = string.Empty;
            this.Manufacturer = string.Empty;
            // Removes the backslashes from the drive path, so "F:\" shows as "F:".
            this.CustomName = this.driveName.Replace("\\", string.Empty);
            this.IMEI = "";
            this.OSPlatform = MobilePlatformID.SDCard;
        }

        #region DeviceInfo 成员

        public override void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            base.LoadBaseInfo(baseInfo);
            // Restores that name when the base info leaves it empty; the platform is then set to
            // SDCard whatever the base info held.
            if (string.IsNullOrEmpty(this.CustomName) && !string.IsNullOrEmpty(driveName))
            {
                this.CustomName = driveName.Replace("\\", string.Empty);
            }
            OSPlatform = MobilePlatformID.SDCard;
        }

        #endregion
    }

    internal class RecoveryManager : IRecoveryManager
    {
        private SDCardDevice device;

        public RecoveryManager(SDCardDevice device)
        {
            this.device = device;
        }

        #region IRecoveryManager Members

        public IAsyncTask RawScan(RawScanType scanType, RawScanFileType scanFileTypes, SyncCompletedHandler completed, object userState)
        {
            // Ignores the scan type, file types, handler and user state and returns the device's
            // own scan task.
            return device.ScanTask;
        }

        public void StopAllRecover()
        {
        }

        public void BeginBatchRecover()
        {
        }

        public void EndBatchRecover()
        {
        }

        #endregion
    }
}
