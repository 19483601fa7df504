/*
 * Keeps track of which recovered files to pull from the SD card engine, and marks each one Success
 * or Failed when the engine reports back. While a scan runs, AddPreFetchFile requests small files
 * at once and holds large ones until StartAllFetch queues them. AddPriorityFetchFile switches to
 * priority mode: it stops the scan, drops both pre-fetch tables and requests only the files a
 * reader is waiting for. Pre-fetch additions are ignored until the last priority file completes or
 * fails. Results arrive through InteropRecovery's shared dispatcher, which calls this class's
 * callback only while no scan callback is registered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.SDCard;

namespace ZALRELIN.Device.SDCard
{
    internal class FetchFileManager
    {
        private SDCardDevice device;
        /// <summary>
        /// Created on the first pre-fetch and also stored in InteropRecovery.fetchCallBack, which
        /// is where the native dispatcher looks for it.
        /// </summary>
        private OPE_CALLBACK opeCallBack;
        /// <summary>
        /// 32 MiB is 33,554,432 bytes; a file is small only if it is strictly below this, so a file
        /// of exactly 33,554,432 bytes is held as large.
        /// </summary>
        private const int LargeFileSize = 1024 * 1024 * 32;

        /// <summary>
        /// Large files are keyed by media Id and wait here until StartAllFetch; entries are not
        /// removed after they complete.
        /// </summary>
        private Dictionary<string, IScanMedia> preLargeFileIDDict;
        private Dictionary<string, IScanMedia> preSmallFileIDDict;
        private Dictionary<string, IScanMedia> priorityFileIDDict;
        /// <summary>
        /// Set by the first AddPriorityFetchFile and cleared only when priorityFileIDDict empties
        /// in the complete or failed handler.
        /// </summary>
        private bool isPriority;

        public FetchFileManager(SDCardDevice device)
        {
            this.device = device;
            this.preLargeFileIDDict = new Dictionary<string, IScanMedia>();
            this.preSmallFileIDDict = new Dictionary<string,IScanMedia>();
            this.priorityFileIDDict = new Dictionary<string, IScanMedia>();
        }

        /// <summary>
        /// Example: a 1,000,000-byte file is below 33,554,432, so it is recorded and requested now;
        /// a 40,000,000-byte file is only recorded. An Id already in its table is ignored. The
        /// callback is registered even in priority mode, but then nothing else happens.
        /// </summary>
        public void AddPreFetchFile(IScanMedia media)
        {
            if (this.opeCallBack == null)
            {
                this.opeCallBack = new OPE_CALLBACK(this.OpeCallBack);
                InteropRecovery.fetchCallBack = opeCallBack;
            }

            if (!this.isPriority)
            {
                if (media.Size < LargeFileSize)
                {
                    if (!this.preSmallFileIDDict.ContainsKey(media.Id))
                    {
                        this.preSmallFileIDDict.Add(media.Id, media);
                        InteropRecovery.FetchFileById(media.Id);
                    }
                }
                else
                {
                    if (!this.preLargeFileIDDict.ContainsKey(media.Id))
                    {
                        this.preLargeFileIDDict.Add(media.Id, media);
                    }
                }
            }
        }

        /// <summary>
        /// Queues every held large file that has not already been fetched, smallest first, because
        /// AscendingSizeComparer sorts by ascending size.
        /// </summary>
        public void StartAllFetch()
        {
            List<IScanMedia> list = new List<IScanMedia>(preLargeFileIDDict.Values);

            list.Sort(new AscendingSizeComparer());
             
            foreach (IScanMedia media in list)
            {
                // Only Success is skipped, so a file in any other state, Failed included, is
                // requested again.
                if (media.DownloadLocalType != DownloadStateType.Success)
                {
                    InteropRecovery.FetchFileById(media.Id);
                }
            }
        }

        /// <summary>
        /// The first call blocks about 1.5 s in StopScan, which also clears the engine's transfer
        /// queue. Emptying the pre-fetch tables means later completions for those Ids no longer
        /// update their media. ReadFileTask calls this every 500 ms, so an Id that is still pending
        /// is not requested twice.
        /// </summary>
        public void AddPriorityFetchFile(IScanMedia media)
        {
            if (!this.isPriority)
            {
                this.isPriority = true;
                InteropRecovery.StopScan();
                this.preSmallFileIDDict.Clear();
                this.preLargeFileIDDict.Clear();
            }

            if (!this.priorityFileIDDict.ContainsKey(media.Id))
            {
                this.priorityFileIDDict.Add(media.Id, media);
                InteropRecovery.FetchFileById(media.Id);
            }
        }

        /// <summary>
        /// Only file-complete and transfer-fail notifications are handled; every other type is
        /// ignored, and 0 is always returned to the engine.
        /// </summary>
        private int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            switch (type)
            {
                case Callback_Type.Callback_File:
                    FetchFileComplete(data1, data2);
                    break;
                case Callback_Type.Callback_TransferFileFail:
                    FetchFileFailed(data1, data2);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// data1 is the byte length of the UTF-8 file Id at data2. A priority match overrides a
        /// pre-fetch match for the same Id and is removed from its table. Removing the last one
        /// ends priority mode, so AddPreFetchFile accepts files again.
        /// </summary>
        private void FetchFileComplete(int data1, IntPtr data2)
        {
            byte[] rawData = new byte[data1];
            Marshal.Copy(data2, rawData, 0, rawData.Length);

            string fileData = Encoding.UTF8.GetString(rawData);
            if (!string.IsNullOrEmpty(fileData))
            {
                Trace.WriteLine(string.Format("SDCard get file {0} complete", fileData));

                IScanMedia media = null;
                if (this.preLargeFileIDDict.ContainsKey(fileData))
                {
                    media = this.preLargeFileIDDict[fileData];
                }
                else if (this.preSmallFileIDDict.ContainsKey(fileData))
                {
                    media = this.preSmallFileIDDict[fileData];
                }

                if (this.priorityFileIDDict.ContainsKey(fileData))
                {
                    media = this.priorityFileIDDict[fileData];
                    this.priorityFileIDDict.Remove(fileData);

                    if (this.priorityFileIDDict.Count <= 0)
                    {
                        isPriority = false;
                    }
                }

                if (media != null)
                {
                    media.DownloadLocalType = DownloadStateType.Success;
                }
            }
        }

        /// <summary>
        /// Only priority files are marked Failed and removed here; for pre-fetched files the
        /// failure is only traced, and their state is left unchanged.
        /// </summary>
        private void FetchFileFailed(int data1, IntPtr data2)
        {
            byte[] rawData = new byte[data1];
            Marshal.Copy(data2, rawData, 0, rawData.Length);
            string fileData = Encoding.UTF8.GetString(rawData);
            if (!string.IsNullOrEmpty(fileData))
            {
                Trace.WriteLine(string.Format("SDCard get file {0} failed", fileData));
            }

            if (this.priorityFileIDDict.ContainsKey(fileData))
            {
                this.priorityFileIDDict[fileData].DownloadLocalType = DownloadStateType.Failed;
                this.priorityFileIDDict.Remove(fileData);

                if (this.priorityFileIDDict.Count <= 0)
                {
                    isPriority = false;
                }
            }
        }

        /// <summary>
        /// Orders media by Size ascending; for example, sizes 50 MB, 33 MB and 40 MB are fetched as
        /// 33, 40, 50.
        /// </summary>
        class AscendingSizeComparer : IComparer<IScanMedia>
        {
            //From small to long
            public int Compare(IScanMedia x, IScanMedia y)
            {
                return x.Size.CompareTo(y.Size);
            }
        }
    }
}
