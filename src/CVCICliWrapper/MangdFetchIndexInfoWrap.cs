/*
 * Wraps a native index-lookup object so managed code can resolve a V2 index, given its GUIDs, to
 * an archive file id and offset. The constructor creates the native object through the Windows or
 * Linux binding. ciLookUpV2IndexByGuid forwards that pointer with the caller's arguments and a
 * 1024-character error buffer. Dispose or the finalizer deletes the object at most once, guarded
 * by disposedValue.
 */
using DM2WebLib.Utils;
using System;
using System.Runtime.InteropServices;

namespace CVCICliWrapper
{

    public class MangdFetchIndexInfoWrap : IDisposable
    {

        const string libPath = "DM2MRetriveIndexingMetaData.dll";

        /// <summary>
        /// Native object pointer returned by createMangdFetchIndexInfoWrap; every lookup passes it
        /// and Dispose releases it.
        /// </summary>
        private System.IntPtr m_MangdFetchIndexInfoWrap = System.IntPtr.Zero;

        [DllImport(libPath, EntryPoint = "createMangdFetchIndexInfoWrap")]
        public static extern System.IntPtr createMangdFetchIndexInfoWrap();

        public MangdFetchIndexInfoWrap()
        {
            if (ReflectionUtil.IsWindows())
            {
                m_MangdFetchIndexInfoWrap = MangdFetchIndexInfoWrap.createMangdFetchIndexInfoWrap();
            }
            else
            {
                m_MangdFetchIndexInfoWrap = MangdFetchIndexInfoWrapLinux.createMangdFetchIndexInfoWrap();
            }
        }

        [DllImport(libPath, EntryPoint = "LookUpV2IndexByGUID")]
        public static extern int LookUpV2IndexByGUID(System.IntPtr oMangdFetchIndexInfoWrap, string cvTurboGuid, string subclientGuid, int ccId, uint appId, uint appType, ref uint archFileId, ref ulong archFileOffset, System.Text.StringBuilder errStr, uint size);

        /// <summary>
        /// Returns the native int status unchanged. The native call writes archFileId and
        /// archFileOffSet in place, and errStr always receives the buffer text, whether empty or
        /// not.
        /// </summary>
        public int ciLookUpV2IndexByGuid(string cvTurboGuid, string subClientGuid, int ccId, uint appId, uint appType, ref uint archFileId, ref ulong archFileOffSet, ref string errStr)
        {
            // Used both as the StringBuilder capacity and as the length argument, so native code
            // is told it may write up to 1024 characters.
            uint UI_SIZE_ERR_STR = 1024;

            System.Text.StringBuilder psgerrStr = new System.Text.StringBuilder(Convert.ToInt32(UI_SIZE_ERR_STR));

            int nRet = 0;

            if (ReflectionUtil.IsWindows())
            {
                nRet = LookUpV2IndexByGUID(m_MangdFetchIndexInfoWrap, cvTurboGuid, subClientGuid, ccId, appId, appType, ref archFileId, ref archFileOffSet, psgerrStr, UI_SIZE_ERR_STR);
            }
            else
            {
                nRet = MangdFetchIndexInfoWrapLinux.LookUpV2IndexByGUID(m_MangdFetchIndexInfoWrap, cvTurboGuid, subClientGuid, ccId, appId, appType, ref archFileId, ref archFileOffSet, psgerrStr, UI_SIZE_ERR_STR);
            }

            // Keeps this reachable until the lookup returns, so the finalizer cannot delete the
            // native object while the call is using it.
            System.GC.KeepAlive(this);

            errStr = psgerrStr.ToString();

            return nRet;
        }

        [DllImport(libPath, EntryPoint = "deleteMangdFetchIndexInfoWrap")]
        public static extern void deleteMangdFetchIndexInfoWrap(System.IntPtr mObject);
        #region IDisposable Support
        /// <summary>
        /// Set after the native delete so a repeat Dispose or the finalizer does not free the same
        /// pointer twice.
        /// </summary>
        private bool disposedValue = false;

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is ignored; the unmanaged object is released the same way on both
            // paths.
            if (!disposedValue)
            {
                if (ReflectionUtil.IsWindows())
                {
                    MangdFetchIndexInfoWrap.deleteMangdFetchIndexInfoWrap(m_MangdFetchIndexInfoWrap);
                }
                else
                {
                    MangdFetchIndexInfoWrapLinux.deleteMangdFetchIndexInfoWrap(m_MangdFetchIndexInfoWrap);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // An explicit Dispose has already freed the native object, so the finalizer is turned
            // off.
            GC.SuppressFinalize(this);
        }

        ~MangdFetchIndexInfoWrap()
        {
            Dispose(false);
        }
        #endregion

    }

}
