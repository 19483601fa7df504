/*
 * Static wrapper over two native recovery libraries, holding the main engine handle (Handle) and a
 * second handle (FactoryModeHandle) that all callers share. The expected order is: Init once to
 * set log paths; one of the FatExt*Scan presets to rebuild both handles and set the FAT and Ext
 * depths; StartScan to launch the scan; FetchFileById to pull files; StopScan or Uninit to end.
 * StartScan, StopScan and FetchFileById do nothing when Handle is zero, and the first and last of
 * these then return false. The engine reports everything through a single dispatcher, which
 * forwards to scanCallBack while it is set and otherwise to fetchCallBack.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.SDCard
{
    internal static class InteropRecovery
    {
        /// <summary>
        /// Zero means no engine; it is set only in InitRawRecovery and cleared only in
        /// UnInitRawRecovery, both under lockhandle. ScanRecoveryTask reads it to see whether setup
        /// succeeded.
        /// </summary>
        public static IntPtr Handle = IntPtr.Zero;
        /// <summary>
        /// Set by ScanRecoveryTask for the length of a scan and cleared afterwards; while it is
        /// non-null, it receives every notification.
        /// </summary>
        public static OPE_CALLBACK scanCallBack;
        /// <summary>
        /// Set by FetchFileManager; reached only when scanCallBack is null.
        /// </summary>
        public static OPE_CALLBACK fetchCallBack;
        /// <summary>
        /// Serializes engine creation and release, so two threads cannot create handles at once or
        /// release the same ones twice.
        /// </summary>
        private static object lockhandle = new object();
        /// <summary>
        /// A new dispatcher delegate is made on each StartScan and kept in this static field after
        /// it is passed to WsAndroidRL_ScanSDDisk.
        /// </summary>
        private static OPE_CALLBACK opeCallBack;
        private static IntPtr FactoryModeHandle = IntPtr.Zero;

        /// <summary>
        /// Makes Init run its setup once per process; Uninit does not reset it, so the log paths
        /// are set only once.
        /// </summary>
        private static bool isInit = false;

        /// <summary>
        /// Creates an SDCardlog folder under the app data path and points both libraries' logs into
        /// it. Failures from the log calls are traced rather than thrown; a failure to create the
        /// directory is not caught.
        /// </summary>
        public static void Init()
        {
            if (!isInit)
            {
                isInit = true;
                string logFolder = Path.Combine(BaseConfig.MyAppDataPath, "SDCardlog");
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                try
                {
                    WSAndroidRecoveryLib.WsAndroidRL_SetLogFilePathW(logFolder);
                    WsSdCardRecover.WSSDREC_SetLogFilePath(Path.Combine(logFolder, "WsSdCardRecover.log"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[SDCardInteropRecovery] - InitLog() Exeption Expetion: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true only if an engine existed before the call; ScanRecoveryTask uses this to
        /// decide whether to pause before reinitializing. It then stops any scan and releases both
        /// handles.
        /// </summary>
        public static bool Uninit()
        {
            bool rtn = false;
            if (IntPtr.Zero != Handle)
            {
                rtn = true;
            }

            //Stop Scan
            StopScan();

            UnInitRawRecovery();

            return rtn;
        }

        /// <summary>
        /// Each preset rebuilds the engine through SetFATAndExtFileScanType. Delete sets both FAT
        /// and Ext to DeepScanFreeSpace; All sets FAT to FormatScan and Ext to DeepScanAll; Senior
        /// sets both to DeepScanAll.
        /// </summary>
        public static void FatExtDeleteScan()
        {
            SetFATAndExtFileScanType(FatSdCardScanType.DeepScanFreeSpace, ExtSdCardScanType.DeepScanFreeSpace);
        }

        public static void FatExtAllScan()
        {
            SetFATAndExtFileScanType(FatSdCardScanType.FormatScan, ExtSdCardScanType.DeepScanAll);
        }
        public static void FatExtSeniorScan()
        {
            SetFATAndExtFileScanType(FatSdCardScanType.DeepScanAll, ExtSdCardScanType.DeepScanAll);
        }



        /// <summary>
        /// Returns true only when the scan was actually launched. A failure to set the file type is
        /// only traced and the scan goes on, but a failure to set the temp path or to start the
        /// scan returns false. The mobile status is set to Normal before the scan begins.
        /// </summary>
        public static bool StartScan(string driveName, string tempPath, SDFileScanType fileType)
        {
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            if (IntPtr.Zero != Handle)
            {
                int setFileTypeResult = WSAndroidRecoveryLib.WsAndroidRL_SetScanFileType(Handle, (UInt32)fileType);
                if (setFileTypeResult != 0)
                {
                    Trace.WriteLine("[InteropRecovery] - StartScan WsAndroidRL_SetScanFileType fail:" + setFileTypeResult);
                }


                int result = WSAndroidRecoveryLib.WsAndroidRL_SetScanTempPath(Handle, tempPath);
                if (result == 0)
                {
                    WSAndroidRecoveryLib.SetMobileStatus(Handle, MobileStatus.Normal);
                    opeCallBack = new OPE_CALLBACK(OpeCallBack);
                    result = WSAndroidRecoveryLib.WsAndroidRL_ScanSDDisk(Handle, driveName, opeCallBack);
                    if (result == 0)
                    {
                        return true;
                    }
                    else
                    {
                        Trace.WriteLine("[InteropRecovery] - StartScan WsAndroidRL_ScanSDDisk fail:" + result);
                    }
                }
                else
                {
                    Trace.WriteLine("[InteropRecovery] - StartScan WsAndroidRL_SetScanTempPath fail:" + result);
                }
            }
            return false;
        }

        /// <summary>
        /// Also clears the engine's transfer queue, so pending file requests are dropped, then
        /// blocks the calling thread for 1500 ms; callers such as Cancel and AddPriorityFetchFile
        /// wait through that pause.
        /// </summary>
        public static void StopScan()
        {
            if (IntPtr.Zero != Handle)
            {
                WSAndroidRecoveryLib.WsAndroidRL_StopScanDisk(Handle);
                WSAndroidRecoveryLib.WsAndroidRL_ClearTransferQueue(Handle);
                System.Threading.Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Exceptions thrown by either handler are traced and swallowed, and the engine then gets
        /// 0.
        /// </summary>
        private static int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            try
            {
                if (scanCallBack != null)
                {
                    return scanCallBack(type, data1, data2);
                }
                else if (fetchCallBack != null)
                {
                    return fetchCallBack(type, data1, data2);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("OpeCallBack:" + e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// True means only that the engine accepted the request with return code 0; whether the
        /// file arrived is reported later through the callback.
        /// </summary>
        public static bool FetchFileById(string fileId)
        {
            if (IntPtr.Zero != Handle)
            {
                int hr = WSAndroidRecoveryLib.WsAndroidRL_GetFileByFileID(Handle, fileId);
                if (hr == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tearing down first makes the depth settings apply to freshly created handles; the
        /// teardown also runs CleanScanDisk on the old engine.
        /// </summary>
        private static void SetFATAndExtFileScanType(FatSdCardScanType fatType, ExtSdCardScanType extType)
        {
            UnInitRawRecovery();
            InitRawRecovery();
            SetFatSdCardScanType(fatType);
            SetExtSdCardScanType(extType);
        }

        /// <summary>
        /// Both libraries get the same depth, and success needs both return codes to be 0, though
        /// only the first is traced. SetFATAndExtFileScanType does not use the result.
        /// </summary>
        private static bool SetFatSdCardScanType(FatSdCardScanType type)
        {
            Trace.WriteLine(string.Format("Begin SetFatSdCardScanType type {0}, value={1}", type, (int)type));
            int ret = WSAndroidRecoveryLib.WsAndroidRL_SetFatSdCardScanType(Handle, type);
            int ret2 = WsSdCardRecover.WSSDREC_SetFatSdCardScanType(FactoryModeHandle, type);
            Trace.WriteLine(string.Format("End SetFatSdCardScanType ret={0}", ret));
            return ret == 0 && ret2 == 0;
        }

        private static bool SetExtSdCardScanType(ExtSdCardScanType type)
        {
            Trace.WriteLine(string.Format("Begin SetExtSdCardScanType type {0}, value={1}", type, (int)type));
            int ret = WSAndroidRecoveryLib.WsAndroidRL_SetExtSdCardScanType(Handle, type);
            int ret2 = WsSdCardRecover.WSSDREC_SetExtSdCardScanType(FactoryModeHandle, type);
            Trace.WriteLine(string.Format("End SetExtSdCardScanType ret={0}", ret));
            return ret == 0 && ret2 == 0;
        }

        private static void CleanScanDisk()
        {

            Trace.WriteLine("___Begin CleanScanDisk");
            if (IntPtr.Zero != Handle)
            {
                WSAndroidRecoveryLib.WsAndroidRL_CleanScanDisk(Handle);
            }
            Trace.WriteLine("___End CleanScanDisk");
        }

        /// <summary>
        /// Returns true at once if an engine already exists. Success is judged only by Handle;
        /// FactoryModeHandle is not checked.
        /// </summary>
        private static bool InitRawRecovery()
        {
            lock (lockhandle)
            {
                if (IntPtr.Zero != Handle)
                {
                    return true;
                }

                try
                {
                    Handle = WSAndroidRecoveryLib.WsAndroidRL_InitRawRecovery("");
                    FactoryModeHandle = WsSdCardRecover.WSSDREC_InitRecovery(1);

                    return Handle != IntPtr.Zero;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[WSAndroidRecoveryLib] - WsAndroidRL_InitRawRecovery Exception: {0}", e.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Does nothing without a handle; otherwise cleans the scan state before releasing both
        /// libraries' handles.
        /// </summary>
        private static void UnInitRawRecovery()
        {
            lock (lockhandle)
            {
                if (IntPtr.Zero == Handle)
                {
                    return;
                }

                try
                {
                    CleanScanDisk();
                    WSAndroidRecoveryLib.WsAndroidRL_UnInitRawRecovery(Handle);
                    WsSdCardRecover.WSSDREC_UnInitRecovery(FactoryModeHandle);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("[WSAndroidRecoveryLib] - UnInitRawRecovery Exception: {0}", e.Message));
                }
                finally
                {
                    // The handles are cleared even if uninit throws, so the next init always
                    // creates new ones.
                    Handle = IntPtr.Zero;
                    FactoryModeHandle = IntPtr.Zero;
                }
            }
        }


    }
}
