/*
 * Declares P/Invoke entry points into a native SD card recovery library; WSSDREC_InitRecovery
 * returns an IntPtr handle, and the scan-type setters and WSSDREC_UnInitRecovery each take such a
 * handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.SDCard
{
    internal static class WsSdCardRecover
    {
        /// <summary>
        /// Every import below binds to this library, which is loaded on the first call.
        /// </summary>
        private const string dllName = "WsSdCardRecover.dll";

        /// <summary>
        /// The path is marshalled as a null-terminated ANSI string.
        /// </summary>
        [DllImport(dllName, EntryPoint = "WSSDREC_SetLogFilePath")]
        public extern static void WSSDREC_SetLogFilePath([MarshalAs(UnmanagedType.LPStr)]string logFileFullPath);

        [DllImport(dllName, EntryPoint = "WSSDREC_InitRecovery")]
        public extern static IntPtr WSSDREC_InitRecovery(int mode);
        
        [DllImport(dllName, EntryPoint = "WSSDREC_SetFatSdCardScanType")]
        public extern static int WSSDREC_SetFatSdCardScanType(IntPtr handle, FatSdCardScanType type);
        
        [DllImport(dllName, EntryPoint = "WSSDREC_SetExtSdCardScanType")]
        public extern static int WSSDREC_SetExtSdCardScanType(IntPtr handle, ExtSdCardScanType type);
        
        [DllImport(dllName, EntryPoint = "WSSDREC_UnInitRecovery")]
        public extern static int WSSDREC_UnInitRecovery(IntPtr handle);     
     }
}
