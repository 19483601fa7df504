/*
 * Declares the managed bindings to a native recovery library and the native enumerations that go
 * with them. InitRawRecovery returns a manager handle that every other call except SetLogFilePathW
 * takes as its first argument, and UnInitRawRecovery releases that handle. Scanning reports back
 * through OPE_CALLBACK, whose first argument is a Callback_Type value. Depending on the function,
 * strings cross as ANSI or Unicode BSTRs or through a UTF-8 marshaler. Where an EntryPoint is
 * given it names the exported _v2 function, and the managed name can differ from it, as with
 * WsAndroidRL_CleanScanDisk and SetMobileStatus.
 */
using System;
using System.Runtime.InteropServices;

using ZALRELIN.Common;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// A delegate passed to ScanSDDisk must stay referenced from managed code for as long as the
    /// library may call it; otherwise the garbage collector can collect it while native code still
    /// holds the pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int OPE_CALLBACK(Callback_Type type, Int32 data1, IntPtr data2);

    /// <summary>
    /// Every member is static extern, so each call goes straight to the native export. The class
    /// holds no state, so the caller keeps the handle.
    /// </summary>
    static class WSAndroidRecoveryLib
    {
        /// <summary>
        /// The runtime resolves this library through its normal DLL search when the first call is
        /// made, not when the class loads.
        /// </summary>
        const string dllName = @"WSAndroidRecoveryLib.dll";

        //设置日志文件路径
        [DllImport(dllName)]
        public static extern void WsAndroidRL_SetLogFilePathW(
            [MarshalAs(UnmanagedType.BStr)] string szFullPath);

        //清理已扫描文件
        [DllImport(dllName, EntryPoint = "WsAndroidRL_ClearScanDisk_v2")]
        public static extern void WsAndroidRL_CleanScanDisk(IntPtr handle /* [in] handle to manager */ );

        /// <summary>
        /// The file id goes as an ANSI BSTR. SetLogFilePathW sends a Unicode BSTR instead, and
        /// SetScanTempPath converts its path with UTF8Marshaler, so each string argument crosses in
        /// the encoding its own function declares.
        /// </summary>
        [DllImport(dllName, EntryPoint = "WsAndroidRL_GetFileByFileID_v2")]
        public static extern int WsAndroidRL_GetFileByFileID(IntPtr handle /* handle to manager */,
            [MarshalAs(UnmanagedType.AnsiBStr)] string szFileID);

        //设置扫描文件类型  
        [DllImport(dllName, EntryPoint = "WsAndroidRL_SetScanFileType_v2", CharSet=CharSet.Ansi)]
        public static extern int WsAndroidRL_SetScanFileType(IntPtr handle, UInt32 type);

        //暂停扫描  
        [DllImport(dllName, EntryPoint = "WsAndroidRL_PauseScanDisk_v2", CharSet=CharSet.Ansi)]
        public static extern int WsAndroidRL_PauseScanDisk(IntPtr handle);

        //暂停后启动扫描  
        [DllImport(dllName, EntryPoint = "WsAndroidRL_ContinueScanDisk_v2", CharSet=CharSet.Ansi)]
        public static extern int WsAndroidRL_ContinueScanDisk(IntPtr handle);

        //停止扫描  
        [DllImport(dllName, EntryPoint = "WsAndroidRL_StopScanDisk_v2", CharSet=CharSet.Ansi)]
        public static extern int WsAndroidRL_StopScanDisk(IntPtr handle);

        //清除拉取队列，用于继续、暂停扫描时使用
        [DllImport(dllName, EntryPoint = "WsAndroidRL_ClearTransferQueue_v2")]
        public static extern void WsAndroidRL_ClearTransferQueue(IntPtr handle /* [in] handle to manager */ );

        // 获取管理类句柄
        [DllImport(dllName, EntryPoint = "WsAndroidRL_InitRawRecovery_v2", CharSet=CharSet.Ansi)]
        public static extern IntPtr WsAndroidRL_InitRawRecovery([MarshalAs(UnmanagedType.AnsiBStr)] string szSerial = null);

        // 释放SDK资源
        [DllImport(dllName, EntryPoint = "WsAndroidRL_UnInitRawRecovery_v2", CharSet=CharSet.Ansi)]
        public static extern void WsAndroidRL_UnInitRawRecovery(IntPtr handle);

        // 扫描SD卡
        [DllImport(dllName, EntryPoint = "WsAndroidRL_ScanSDDisk_v2", CharSet=CharSet.Ansi)]
        public static extern int WsAndroidRL_ScanSDDisk(IntPtr handle /* [in] handle to manager */,
                                                        [MarshalAs(UnmanagedType.AnsiBStr)] string szDriveLetter /* [in] 挂载设备中sd卡的盘符 C、D、E、F */,
                                                        OPE_CALLBACK callback /* [in] 回调函数 */);

        //设置扫描文件存放的目录
        [DllImport(dllName, EntryPoint = "WsAndroidRL_SetScanTempPath_v2")]
        public static extern int WsAndroidRL_SetScanTempPath(IntPtr handle,
                    [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))] string szPath);

        // 设置fat设备扫描类型
        [DllImport(dllName, EntryPoint = "WsAndroidRL_SetFatSdCardScanType_v2")]
        public static extern int WsAndroidRL_SetFatSdCardScanType(IntPtr handle,
                                                                  FatSdCardScanType type);    

        // 设置ext设备扫描类型
        [DllImport(dllName, EntryPoint = "WsAndroidRL_SetExtSdCardScanType_v2")]
        public static extern int WsAndroidRL_SetExtSdCardScanType(IntPtr handle,
                                                                  ExtSdCardScanType type); 

        // 设置手机为恢复模式, 此函数仅在raw management为恢复模式
        [DllImport(dllName, EntryPoint = "WsAndroidRL_SetMobileStatus_v2")]
        public static extern void SetMobileStatus(IntPtr handle,
                                                  MobileStatus status);
    }

    /// <summary>
    /// 对应WSAndroidProtocolsDefine.h中CallbackType
    /// </summary>
    enum Callback_Type : int
    {
        /// <summary>
        /// Values are fixed to the native numbering, so members must not be reordered or
        /// renumbered. No member has the value 35, and the later groups start at 100 and 200.
        /// </summary>
        Callback_Begin = 1,
        Callback_Finish = 2,
        Callback_File = 3,
        Callback_Progress = 4,
        Callback_ConfirmOnPhone = 5,
        Callback_RestartPhoneBegin = 6,
        Callback_RestartPhoneEnd = 7,
        Callback_FramaRootBegin = 8,
        Callback_FramaRootEnd = 9,
        Callback_AdbBackupBegin = 10,
        Callback_AdbBackupEnd = 11,
        Callback_AdbRestoreBegin = 12,
        Callback_AdbRestoreEnd = 13,
        Callback_SonyRestoreBegin = 14,
        Callback_SonyRestoreEnd = 15,
        Callback_ServiceTestBegin = 16,
        Callback_ServiceTestEnd = 17,
        Callback_UnknownSourceBegin = 18,
        Callback_UnknownSourceEnd = 19,
        Callback_USBWithChargeOnlyBegin = 20,
        Callback_USBWithChargeOnlyEnd = 21,
        Callback_USBWithMTPOnlyBegin = 22,
        Callback_USBWithMTPOnlyEnd = 23,
        Callback_AdbDisconnected = 24,
        Callback_AdbReconnected = 25,
        Callback_AutoOperationBegin = 26,
        Callback_AutoOperationEnd = 27,
        Callback_WaitForDeviceAuth = 28,
        Callback_WaitForDevice = 29,
        Callback_SdCardInitDone = 30,

        Callback_GetDbErroeMessage = 31,

        Callback_VerifyAppDisplay = 32,
        Callback_VerifyAppDisappear = 33,
        Callback_VerifyAppFailure = 34,
        Callback_FileInfo = 36,
        Callback_TransferFileFail = 37,	//扫描过程中无法全部拉取scan_media中文件

        Callback_DbCarverError = 100,
        Callback_DbCarverCarving = 101,
        Callback_DbCarverDone = 102,
        Callback_DbCarverPause = 103,

        Callback_DeleteScan = 200,
        Callback_FormatScan = 201,
        Callback_DeepScan = 202,
    }

    /// <summary>
    /// 对应WSAndroidSDCardRecovery.h中WSAndroidExtSdCardScanType
    /// </summary>
    enum ExtSdCardScanType
    {
		/// <summary>
		/// The same member name has a different number here than in FatSdCardScanType: DeepScanAll
		/// is 0 for ext and 1 for FAT, so values must not be cast from one enum to the other.
		/// </summary>
		DeepScanAll = 0,
		DeepScanFreeSpace = 1,
    }

    /// <summary>
    /// 对应WSAndroidSDCardRecovery.h中WSAndroidFatSdCardScanType
    /// </summary>
    enum FatSdCardScanType
    {
		FormatScan = 0,
		DeepScanAll = 1,
		DeepScanFreeSpace = 2,
    }

    /// <summary>
    /// 对应WSAndroidSDCardRecovery.h中WSSDFileScanType
    /// </summary>
    enum SDFileScanType
    {
        /// <summary>
        /// Each value is a single bit, so types combine with OR; All is 1 | 2 | 4 | 8 = 15.
        /// </summary>
        ScanFile_None     = 0,
        ScanFile_Photo    = 1,
        ScanFile_Video    = 2,
        ScanFile_Audio    = 4,
        ScanFile_Document = 8,
        All = ScanFile_Photo | ScanFile_Video | ScanFile_Audio | ScanFile_Document,
    }

    /// <summary>
    /// 对应WSAndroidSDCardRecovery.h中WSDownloadStateType
    /// </summary>
    internal enum DownloadStateType : int
    {
	    /// <summary>
	    /// Video.Open depends on these values: it opens the local file only under Success and stops
	    /// waiting only on Failed, while None, the default, keeps it waiting.
	    /// </summary>
	    None,		// 默认状态
	    Success,	// 该文件已成功下载至photograph
	    Failed, 	// 该文件已下载失败
    };

    /// <summary>
    /// 对应WSAndroidStatus.h中MobileStatus
    /// </summary>
    enum MobileStatus : int
	{
        /// <summary>
        /// Passed to SetMobileStatus as the int values 0 and 1.
        /// </summary>
        Normal    = 0,
        Recovery  = 1,
    };

    /// <summary>
    /// 对应WSAndroidRecoveryLib.h中WSAndroidRLResult
    /// </summary>
    enum WSAndroidRLResult : int
    {
        /// <summary>
        /// Success is 0 and every listed error is negative. No member covers -21 to -23, so an int
        /// result in that range maps to no named value.
        /// </summary>
        WS_SUCCESS = 0,
        WS_ERROR_UNKNOWN = -1,
        WS_ERROR_INVALID_PARAM = -2,
        WS_ERROR_DEVICE_NOT_FOUND = -3,
        WS_ERROR_CREATE_PROCESS_FAILED = -4,
        WS_ERROR_PUSH_FILE_FAILED = -5,
        WS_ERROR_UNSUPPORT_OS = -6,
        WS_ERROR_EXPLOIT_FAIL = -7,
        WS_ERROR_TEM_ROOT_FAIL = -8,
        WS_ERROR_ROOT_FAIL = -9,
        WS_ERROR_GET_SYS_DEV_FAIL = -10,
        WS_ERROR_PHONE_SD_CARD_NOT_FOUND = -11,
        WS_ERROR_PHONE_NOT_ROOTED = -12,
        WS_ERROR_APK_SERVICE_INIT_FAILED = -13,
        WS_ERROR_ENUM_DISK_FAILED = -14,
        WS_ERROR_REMOUNT_SYSTEM_FAILED = -15,
        WS_ERROR_CHMOD_FILE_FAILED = -16,
        WS_ERROR_PULL_FILE_FAILED = -17,
        WS_ERROR_DEVICE_OFFLINE = -18,
        WS_SEND_CMD_FAILED = -19,
        WS_RECV_RESULT_FAILED = -20,
        WS_ERROR_ROOT_OPERATION_FAIL = -24,
        WS_ERROR_ADB_BACKUP_EXTRACT_AB_FAIL = -25,
        WS_ERROR_ADB_BACKUP_EXTRACT_TAR_FAIL = -26,
        WS_ERROR_ADB_BACKUP_FILE_NOT_EXIST = -27,
        WS_ERROR_PROP_STRING_NOT_SUPPORT = -28,
        WS_ERROR_PROP_KEY_NOT_FOUND = -29,
        WS_ERROR_DEVICE_UNKNOWN = -30,
        WS_DATA_LOCAL_TMP_FIX_FAIL = -31,
        WS_ERROR_COPY_FILES	= -32,
        WS_ERROR_DEVICE_CHANGED = -33,		// 恢复过程中设备已改变
        WS_ERROR_LOCAL_BAK_NOT_EXIST = -34,	// remote data path 文件不存在
        WS_ERROR_SCAN_DISK_UNKNOWN = -35,	// 扫描未知错误，未创建成功SD卡
    };

}
