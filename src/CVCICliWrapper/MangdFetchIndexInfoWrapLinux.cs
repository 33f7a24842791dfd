/*
 * Wraps a native lookup object from the same shared library: create a handle, look up an index by
 * GUIDs, then delete the handle.
 */
namespace CVCICliWrapper
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    internal static class MangdFetchIndexInfoWrapLinux
    {
        private const string unixLibPath = @"../Base64/libcvDM2MRetrieveIndexingMetaData.so";

        [DllImport(unixLibPath, EntryPoint = "createMangdFetchIndexInfoWrap")]
        public static extern IntPtr createMangdFetchIndexInfoWrap();

        /// <summary>
        /// Looks up by two GUID strings plus the ccId, appId and appType values. The archive file
        /// id and offset come back through the ref parameters, and errStr is a caller-owned buffer
        /// whose capacity is passed as size. The int return is the native status.
        /// </summary>
        [DllImport(unixLibPath, EntryPoint = "LookUpV2IndexByGUID")]
        public static extern int LookUpV2IndexByGUID(
            IntPtr oMangdFetchIndexInfoWrap,
            [MarshalAs(UnmanagedType.LPStr)]string cvTurboGuid,
            [MarshalAs(UnmanagedType.LPStr)]string subclientGuid,
            int ccId,
            uint appId,
            uint appType,
            ref uint archFileId,
            ref ulong archFileOffset,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder errStr,
            uint size);


        [DllImport(unixLibPath, EntryPoint = "deleteMangdFetchIndexInfoWrap")]
        public static extern void deleteMangdFetchIndexInfoWrap(IntPtr mObject);
    }
}
