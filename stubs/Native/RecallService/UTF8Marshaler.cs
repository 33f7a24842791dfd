// Stand-in for the native recall interface's string marshaler (Pelvevel.Messaging.RecallService): strings cross to native code as UTF-8.
using System;
using System.Runtime.InteropServices;

namespace Pelvevel.Messaging.RecallService
{
    public class UTF8Marshaler : ICustomMarshaler
    {
        private static readonly UTF8Marshaler instance = new UTF8Marshaler();

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return Marshal.StringToCoTaskMemUTF8((string)managedObj);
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
