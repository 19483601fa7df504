/*
 * Lets interop signatures pass strings as UTF-8 through one shared instance. Each string is copied
 * into COM task memory on the way in, and that memory is freed after the call.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Passes a string to native code as null-terminated UTF-8, freed after the call.
    /// </summary>
    public class UTF8Marshaler : ICustomMarshaler
    {
        private static readonly UTF8Marshaler instance = new UTF8Marshaler();

        /// <summary>
        /// The cookie is ignored.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            // A null string becomes a null pointer, and freeing it afterwards does nothing.
            return managedObj == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUTF8((string)managedObj);
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStringUTF8(pNativeData);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeCoTaskMem(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }
}
