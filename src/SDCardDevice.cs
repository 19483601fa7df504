/*
 * Represents a mounted SD card drive as a mobile device whose photo, music, video and document
 * managers are filled from scan results. The constructor builds a connection for the drive and
 * registers this object, plus a lazily created recovery manager, as services on it. Managers, the
 * fetch manager and the scan task are created on first access and reused; most areas outside the
 * reported capabilities throw NotImplementedException. ScanSavePath decides where recovered files
 * are kept locally, remembering the choice in a settings file and on first use preferring the
 * writable fixed drive with the most free space.
 */
using System;
using System.IO;
using ZALRELIN.Configuration;
using DeviceInterface = ZALRELIN.Device;
using System.Drawing;
using ZALRELIN.Common;
using System.ComponentModel.Design;

namespace ZALRELIN.Device.SDCard
{
    internal class SDCardDevice : DeviceInterface.IMobileDevice,IDisposable
    {
        private SDCardDeviceInfo deviceInfo;
        DeviceInterface.IUSBDeviceConnection connection;
        private string driveName;
        ScanRecoverType scanType;
        /// <summary>
        /// Cached result of ScanSavePath; empty means not yet resolved.
        /// </summary>
        string scanSavePath = string.Empty;
        /// <summary>
        /// Sd卡数据扫描文件类型，默认都扫描
        /// </summary>
        SDFileScanType scanfileType = SDFileScanType.All;

        PhotoManager photoManager;
        MusicManager musicManager;
        VideoManager videoManager;
        AppDocumentManager appDocumentManager;
        ScanRecoveryTask scanTask;
        FetchFileManager fetchManager;
        StorageSpaceInfos storageSpaceInfos;
        RecoveryManager recoveryManager;

        /// <summary>
        /// Guards only the lazy creation of fetchManager and scanTask.
        /// </summary>
        object lockObj = new object();

        public SDCardDevice(string driveName)
        {
            this.driveName = driveName;
            // Apart from the drive name and the platform and flag arguments, every field of the
            // base info is an empty string.
            USBDeviceBaseInfo baseInfo = new USBDeviceBaseInfo(driveName, string.Empty, string.Empty, string.Empty, string.Empty, MobilePlatformID.IOSDevice, string.Empty, string.Empty, true);
            // The connection's existing IMobileDevice service is then removed and this device
            // added in its place, so lookups through the connection return this object.
            this.connection = new SDCardConnection(baseInfo);
            ((IServiceContainer)this.connection).RemoveService(typeof(DeviceInterface.IMobileDevice));
            ((IServiceContainer)this.connection).AddService(typeof(DeviceInterface.IMobileDevice), this);
            // Registered as a factory, so the recovery manager is built only when it is first
            // requested through the connection or the RecoveryManager property.
            IServiceContainerHelper.AddService<DeviceInterface.IRecoveryManager>((IServiceContainer)this.connection, () => this.RecoveryManager);  
            this.deviceInfo = new SDCardDeviceInfo(baseInfo,this.driveName);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases nothing; managers and tasks created by this device are not disposed here.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion

        #region IMobileDevice Members

        public DeviceInterface.IDeviceInfo DeviceInfo
        {
            get { return this.deviceInfo; }
        }

        DeviceInterface.IDeviceConnection DeviceInterface.IMobileDevice.Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Only these five areas are reported; most properties for other areas throw
        /// NotImplementedException.
        /// </summary>
        public DeviceInterface.DeviceCapacitabilities Capacitabilities
        {
            get { return DeviceInterface.DeviceCapacitabilities.Photo | DeviceInterface.DeviceCapacitabilities.Music | DeviceInterface.DeviceCapacitabilities.Video | DeviceInterface.DeviceCapacitabilities.Document
                | DeviceInterface.DeviceCapacitabilities.AndroidScan; }
        }

        public DeviceInterface.IFileManager FileManager
        {
            get { throw new NotImplementedException(); }
        }

        public RecoveryManager RecoveryManager
        {
            get
            {
                if (recoveryManager == null)
                {
                    recoveryManager = new RecoveryManager(this);
                }
                return recoveryManager;
            }
        }

        public bool IsStorageExists
        {
            get { return true; }
        }

        public DeviceInterface.IDaemonManager DaemonManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IDeviceSettings Settings
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns null rather than throwing, so callers must check for null.
        /// </summary>
        public DeviceInterface.IDataStatistics Statistics
        {
            get { return null; }
        }

        /// <summary>
        /// Built on first read without taking lockObj, unlike FetchManager and ScanTask.
        /// </summary>
        public DeviceInterface.IStorageSpaceInfos StorageInfos
        {
            get
            {
                if(storageSpaceInfos == null)
                {
                    storageSpaceInfos = new StorageSpaceInfos(this);
                }

                return this.storageSpaceInfos;
            }
        }

        public DeviceInterface.IContactManager ContactManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.ISmsManager SmsManager
        {
            get { throw new NotImplementedException(); }
        }

        DeviceInterface.IPhotoManager DeviceInterface.IMobileDevice.PhotoManager
        {
            get { return this.PhotoManager; }
        }

        /// <summary>
        /// Created on first read and reused; the explicit interface property above returns this
        /// same instance, and the music, video and document managers follow the same pattern.
        /// </summary>
        public PhotoManager PhotoManager
        {
            get 
            {
                if (null == this.photoManager)
                {
                    this.photoManager = new PhotoManager(this);
                }
                return this.photoManager; 
            }
        }

        DeviceInterface.IMusicManager DeviceInterface.IMobileDevice.MusicManager
        {
            get { return this.MusicManager; }
        }

        public MusicManager MusicManager
        {
            get 
            {
                if (null == this.musicManager)
                {
                    this.musicManager = new MusicManager(this);
                }
                return this.musicManager; 
            }
        }

        DeviceInterface.IVideoManager DeviceInterface.IMobileDevice.VideoManager
        {
            get { return this.VideoManager; }
        }

        public VideoManager VideoManager
        {
            get 
            {
                if (null == this.videoManager)
                {
                    this.videoManager = new VideoManager(this);
                }
                return this.videoManager; 
            }
        }

        public DeviceInterface.IAppManager AppManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IMediaLibManager MediaManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.ICallManager CallManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IBlockedListManager BlockedListManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.ICalendarManager CalendarManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IAlarmClockManager AlarmManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IBrowserMarkManager BrowserMarkManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IBrowserHistoryManager BrowserHistoryManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.INotesManager NotesManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IRingtoneManager RingtoneManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IRecordingManager RecordingManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IVoicemailManager VoicemailManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IReminderManager ReminderManager
        {
            get { throw new NotImplementedException(); }
        }

        DeviceInterface.IAppDocumentManager DeviceInterface.IMobileDevice.AppDocumentManager
        {
            get { return this.AppDocumentManager; }
        }

        public AppDocumentManager AppDocumentManager
        {
            get 
            {
                if (null == this.appDocumentManager)
                {
                    this.appDocumentManager = new AppDocumentManager(this);
                }
                return this.appDocumentManager; 
            }
        }

        public DeviceInterface.IWhatsappManager WhatsappManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IWeChatManager WeChatManager
        {
            get { throw new NotImplementedException(); }
        }

        public DeviceInterface.IAppListManager AppListManager
        {
            get { throw new NotImplementedException(); }
        }

        public Bitmap GetScreenshot()
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Creation happens under lockObj, so concurrent first reads share one FetchFileManager;
        /// Open on scanned items reads this on every polling pass.
        /// </summary>
        internal FetchFileManager FetchManager
        {
            get
            {
                lock (this.lockObj)
                {
                    if (fetchManager == null)
                    {
                        fetchManager = new FetchFileManager(this);
                    }
                }

                return fetchManager;
            }
        }

        /// <summary>
        /// Created under lockObj with the scan file type held at that moment, All by default.
        /// </summary>
        internal ScanRecoveryTask ScanTask
        {
            get
            {
                lock (this.lockObj)
                {
                    if (null == this.scanTask)
                    {
                        this.scanTask = new ScanRecoveryTask(this, scanfileType);
                    }
                }

                return this.scanTask;
            }
        }



        /// <summary>
        /// Probes writability by creating a directory with a fresh GUID name inside dirPath and
        /// deleting it; any exception, such as access denied or a read-only drive, gives false.
        /// </summary>
        bool IsCanWrite(string dirPath)
        {
            bool rtn = true;
            try
            {
                string tempPath = Path.Combine(dirPath, Guid.NewGuid().ToString());
                // tempPath already includes dirPath; when it is rooted, as drive names such as C:\
                // are, Path.Combine returns it unchanged, so the directory created is the one
                // deleted next.
                Directory.CreateDirectory(Path.Combine(dirPath, tempPath));
                Directory.Delete(tempPath);
            }
            catch
            {
                rtn = false;
            }
            
            return rtn;
        }

        /// <summary>
        /// Picks, among fixed, ready, writable drives, the one with the most free space. The
        /// comparison is strict and starts at 0, so a drive with no free space is never chosen and
        /// on a tie the first enumerated drive wins: with C: at 20 GB free and D: at 50 GB, D: wins
        /// and the path becomes D:\ScanSDCard.
        /// </summary>
        bool GetMaxDrive(out string maxDrivePath)
        {
            long maxSpace = 0;
            string selectedDrive = string.Empty;
            bool isFound = false;

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady && IsCanWrite(drive.Name))
                {
                    if (drive.TotalFreeSpace > maxSpace)
                    {
                        maxSpace = drive.TotalFreeSpace;
                        selectedDrive = drive.Name;
                        isFound = true;
                    }
                }
            }

            // The folder is created and marked hidden only when it does not already exist. The
            // return value says whether a drive was found, and ScanSavePath uses the path only
            // when it is true.
            maxDrivePath = Path.Combine(selectedDrive, "ScanSDCard");
            if (!Directory.Exists(maxDrivePath))
            {
                Directory.CreateDirectory(maxDrivePath);
                File.SetAttributes(maxDrivePath, FileAttributes.Hidden);
            }

            return isFound;
        }

        /// <summary>
        /// Resolution order: the cached field, then the text saved in the ScanSDCardPathInfo file
        /// under the app data folder, then a fresh choice written back to that file. The saved text
        /// is used as-is, so a stored folder that no longer exists is still returned.
        /// </summary>
        internal string ScanSavePath
        {
            get
            {
                if (!string.IsNullOrEmpty(scanSavePath))
                {
                    return scanSavePath;
                }

                string pathFile = Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo");
                //Find last using save path.
                if (File.Exists(pathFile))
                {
                    scanSavePath = File.ReadAllText(pathFile);
                }

                //New install software or first use
                if (string.IsNullOrEmpty(scanSavePath))
                {
                    string maxDrivePath = string.Empty;
                    // When no drive qualifies, the folder falls back to ScanSDCard under the app
                    // data folder.
                    if (GetMaxDrive(out maxDrivePath))
                    {
                        scanSavePath = maxDrivePath;
                    }
                    else
                    {
                        scanSavePath = Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCard");
                    }

                    File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), scanSavePath);
                }

                return scanSavePath;
            }
            // Persists immediately, so later reads, including in the next session, take this path
            // from the file instead of choosing a drive.
            set
            {
                scanSavePath = value;
                File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), scanSavePath);
            }
        }

        internal string DriveName
        {
            get { return driveName; }
        }

        public ScanRecoverType ScanType
        {
            get
            { 
                return scanType; 
            }
            set
            { 
                scanType = value; 
            }
        }
    }
}
