/*
 * Background task that runs one SD card scan and passes each file it finds to the matching media
 * manager and to the fetch manager. OnWork releases any earlier engine, resets the save folder,
 * picks the scan depth from device.ScanType, registers its callback as scanCallBack and starts the
 * scan. It then blocks in WaitDone until DoScanFinish reports completion. File records arrive on
 * the callback, are filtered, parsed into ScanMedia and routed by type. Clearing scanCallBack at
 * the end lets later engine notifications reach the fetch callback.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.SDCard
{
    internal class ScanRecoveryTask : AsyncTask
    {
        SDCardDevice device;
        OPE_CALLBACK opeCallBack;
        /// <summary>
        /// Makes file records be handled one at a time, since repeatFilterDict is not thread-safe.
        /// </summary>
        object lockObj = new object();        
        /// <summary>
        /// Recreated for each scan and keyed by the raw record string, so only byte-identical
        /// duplicates are dropped.
        /// </summary>
        private Dictionary<string, bool> repeatFilterDict;
        private SDFileScanType fileType;
        /// <summary>
        /// 4096 bytes; photos smaller than this are discarded.
        /// </summary>
        private long defaultFilterImageSize = 1024*4;

        public ScanRecoveryTask(SDCardDevice device, SDFileScanType fileType)
        {
            this.device = device;
            this.fileType = fileType;
        }

        protected override bool OnWork(object workUserState)
        {
            bool isComplete = false;
            // Uninit returns true only if an engine existed; the 2 s pause then comes before the
            // engine is rebuilt.
            if (InteropRecovery.Uninit())
            {
                base.Sleep(2000);
            }

            InteropRecovery.Init();

            try
            {
                // If deleting or creating the folder throws, the path gets a "1" appended for good
                // (for example "scan" becomes "scan1") and is tried once more; a second failure is
                // not caught.
                this.DealWithScanSavePath(device.ScanSavePath);
            }
            catch (Exception)
            {
                device.ScanSavePath = device.ScanSavePath + "1";
                this.DealWithScanSavePath(device.ScanSavePath);
            }

            if (device.ScanType == ScanRecoverType.DeleteScan)
            {
                InteropRecovery.FatExtDeleteScan();
            }
            else if (device.ScanType == ScanRecoverType.AllScan)
            {
                InteropRecovery.FatExtAllScan();
            }
            else if (device.ScanType == ScanRecoverType.SeniorScan)
            {
                InteropRecovery.FatExtSeniorScan();
            }

            // Handle is set only when the depth setup above initialized the engine, so an unknown
            // ScanType skips the scan and returns false.
            if (IntPtr.Zero != InteropRecovery.Handle)
            {
                // While scanCallBack is set, the dispatcher sends every engine notification here,
                // and types other than progress, file info and finish are ignored.
                opeCallBack = new OPE_CALLBACK(OpeCallBack);
                InteropRecovery.scanCallBack = opeCallBack;

                repeatFilterDict = new Dictionary<string,bool>();
                bool result = InteropRecovery.StartScan(device.DriveName, device.ScanSavePath, fileType);
                if (result)
                {
                    // Its result becomes the task result; FireCompleted in DoScanFinish supplies
                    // true or false.
                    isComplete = base.WaitDone();
                }

                InteropRecovery.scanCallBack = null; 
            }

            return isComplete;
        }

        /// <summary>
        /// Also stops the native scan, which blocks the caller for about 1.5 s.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            InteropRecovery.StopScan();
        }

        private int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            switch (type)
            {
                case Callback_Type.Callback_Progress:
                    // A progress value of 0 is not passed on.
                    if (data1 != 0)
                    {
                        base.OnProgress(data1);
                    }
                    
                    break;
                case Callback_Type.Callback_FileInfo:
                    GetScanFile(data1, data2);
                    break;
                case Callback_Type.Callback_Finish:
                    DoScanFinish(data1);
                    System.Diagnostics.Trace.WriteLine("The SDCard scan is complete." + DateTime.Now);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Recursively deletes an existing folder, then creates it empty; a null or empty path does
        /// nothing.
        /// </summary>
        private void DealWithScanSavePath(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private void GetScanFile(int data1, IntPtr data2)
        {
            lock (lockObj)
            {
                DoGetScanFile(data1, data2);
            }
        }

        private void DoGetScanFile(int data1, IntPtr data2)
        {
            try
            {
                byte[] rawData = new byte[data1];
                System.Runtime.InteropServices.Marshal.Copy(data2, rawData, 0, rawData.Length);

                string scanData = System.Text.Encoding.UTF8.GetString(rawData);
                if (Debugger.IsAttached)
                {
                    Trace.WriteLine(string.Format("GetScanFile: fileData={0}", scanData));
                }

                // A record must contain '|' and end with '>'; anything else is dropped before the
                // duplicate check.
                if (string.IsNullOrEmpty(scanData) || scanData.IndexOf('|') == -1 || !scanData.EndsWith(">"))
                {
                    return;
                }

                if (this.repeatFilterDict.ContainsKey(scanData))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("{0} repeated.", scanData));
                    return;
                }
                else
                {
                    this.repeatFilterDict.Add(scanData, false);
                }

                string[] fileAttrs = scanData.Split('|');
                // Exactly nine fields are required, for example "a|1|2|0|p|5|6|100|>".
                if (fileAttrs.Length != 9)
                {
                    return;
                }
                // A blank type field becomes 0 before the cast.
                File_Type fileType = (File_Type)(string.IsNullOrEmpty(fileAttrs[1]) ? 0 : int.Parse(fileAttrs[1]));
                if (fileType == File_Type.File_Unknown)
                {
                    return;
                }

                // Blank fields become "0", except field 4, which stays blank so ScanMedia uses the
                // Id as the name. Field 7 (i = 7 = Length − 2) is first set to "0", then reset to
                // empty so ScanMedia reports Unknown validity.
                for (int i = 0; i <= fileAttrs.Length - 1; i++)
                {
                    if (string.IsNullOrEmpty(fileAttrs[i]))
                    {
                        if (i != 4)
                        {
                            fileAttrs[i] = "0";
                        }

                        if (i == fileAttrs.Length - 2)
                        {
                            fileAttrs[i] = string.Empty;
                        }
                    }
                }

                ScanMedia media = new ScanMedia(fileAttrs, fileType);
                // The record is already in repeatFilterDict, so a repeat of a discarded small
                // photo is also dropped.
                if (media.FileType == File_Type.File_Photo
                    && media.Size < defaultFilterImageSize)
                {
                    return;
                }

                System.Diagnostics.Trace.WriteLine("begin OnFindFile" + media.FileName);
                this.AddScanMediaToManager(media);

                System.Diagnostics.Trace.WriteLine("end OnFindFile" + media.FileName);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[ScanAsyncTake] - DoGetScanFile: Callback_Type.Callback_File " + e.Message + "\r\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// The object returned by the manager, not mediaInfo, is what gets queued for pre-fetch.
        /// Types other than audio, photo, video and document, or a null result from the manager,
        /// skip the fetch.
        /// </summary>
        private void AddScanMediaToManager(ScanMedia mediaInfo)
        {
            IScanMedia media = null;
            if (mediaInfo.FileType == File_Type.File_Audio)
            {
                media = device.MusicManager.AddScanMedia(mediaInfo);
            }
            else if (mediaInfo.FileType == File_Type.File_Photo)
            {
                media = device.PhotoManager.AddScanMedia(mediaInfo);
            }
            else if (mediaInfo.FileType == File_Type.File_Video)
            {
                media = device.VideoManager.AddScanMedia(mediaInfo);
            }
            else if (mediaInfo.FileType == File_Type.File_Document)
            {
                media = device.AppDocumentManager.AddScanMedia(mediaInfo);
            }

            if (media != null)
            {
                device.FetchManager.AddPreFetchFile(media);
            }
        }

        /// <summary>
        /// Progress is forced to 100 in both cases. A value of −1 completes the task as failed
        /// without fetching; any other value queues the held large files and then completes
        /// successfully.
        /// </summary>
        private void DoScanFinish(int data)
        {
            base.OnProgress(100);

            if (data == -1)
            {
                base.FireCompleted(false);
            }
            else
            {
                device.FetchManager.StartAllFetch();
                base.FireCompleted(true);
            }
        }
    }
}
