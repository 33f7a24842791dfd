/*
 * Wraps native exports of the indexing metadata library so managed code can hash a string and
 * drive cloud analytics service, index autoscale and remote message operations. Every wrapper
 * calls ReflectionUtil.IsWindows on each call and routes the same arguments either to the Windows
 * DLL import or to the matching Linux binding. ManagedCVAnalyticsOperation owns one native object.
 * Its constructor creates it, each operation passes the pointer as the first argument, and Dispose
 * or the finalizer deletes it at most once. Text results come back through StringBuilder buffers
 * allocated on the managed side, which are copied into ref string parameters after the native
 * call.
 */
using DM2WebLib.Utils;
using System;
using System.Runtime.InteropServices;

namespace CVCICliWrapper
{
    /// <summary>
    /// Binding for the CVCIMDHash export loaded from a shared object; CVCIMD5 calls it when
    /// IsWindows is false.
    /// </summary>
    public class CVCIMD5Linux
    {
        const string unixLibPath = "../Base64/libcvDM2MRetrieveIndexingMetaData.so";

        [DllImport(unixLibPath, EntryPoint = "CVCIMDHash")]
        public static extern int CVCIMDHash(string sIpData, System.Text.StringBuilder sMDHash);
    }

    /// <summary>
    /// Hashes a string through the native CVCIMDHash export, picking the Windows or Linux binding
    /// at call time.
    /// </summary>
    public class CVCIMD5
    {
        const string libPath = "DM2MRetriveIndexingMetaData.dll";

        /// <summary>
        /// Static extern overload; the instance method below has the same name but takes a ref
        /// string, so overload resolution keeps the two apart.
        /// </summary>
        [DllImport(libPath, EntryPoint = "CVCIMDHash")]
        public static extern int CVCIMDHash(string sIpData, System.Text.StringBuilder sMDHash);


        /// <summary>
        /// Returns the native status code as is and writes the hash text to sMDHash, which is reset
        /// to an empty string first so the caller never keeps an old value.
        /// </summary>
        public int CVCIMDHash(string sIpData, ref string sMDHash)
        {
            sMDHash = "";
            // The native export writes the hash into this 256-character buffer, and the marshaler
            // copies it back after the call.
            System.Text.StringBuilder sMD5_Hash = new System.Text.StringBuilder(256);

            int nRet = 0;

            if (ReflectionUtil.IsWindows())
            {
                // Binds to the static extern overload because the second argument is a
                // StringBuilder, not a ref string.
                nRet = CVCIMDHash(sIpData, sMD5_Hash);
            }
            else
            {
                nRet = CVCIMD5Linux.CVCIMDHash(sIpData, sMD5_Hash);
            }
            
            if (sMD5_Hash != null)
            {
                sMDHash = sMD5_Hash.ToString();
            }

            return nRet;
        }
    }

    public class ManagedCVAnalyticsOperation : IDisposable
    {
        const string libPath = "DM2MRetriveIndexingMetaData.dll";

        /// <summary>
        /// Native object pointer from createManagedCVAnalyticsOperation; every operation forwards
        /// it and Dispose hands it to the delete export.
        /// </summary>
        private System.IntPtr m_ManagedCVAnalyticsOperation = System.IntPtr.Zero;

        [DllImport(libPath, EntryPoint = "createManagedCVAnalyticsOperation")]
        public static extern System.IntPtr createManagedCVAnalyticsOperation();

        [DllImport(libPath, EntryPoint = "BringDownCloudAnalyticsService")]
        public static extern bool BringDownCloudAnalyticsService(System.IntPtr mObject, int clientId, int clusterType, ref int returnCode);

        [DllImport(libPath, EntryPoint = "BringUpCloudAnalyticsService")]
        public static extern bool BringUpCloudAnalyticsService(System.IntPtr m_Object, int clientId, int clusterType, ref int returnCode, string inputXML);

        [DllImport(libPath, EntryPoint = "StartIndexAutoscaleJob")]
        public static extern bool StartIndexAutoscaleJob(System.IntPtr m_Object, long indexServerClientId, long destNodeClientId, ref ulong oJobId, ref int oErrorCode, System.Text.StringBuilder oErrorMessage, uint sizeOfOutErrorMessage);

        [DllImport(libPath, EntryPoint = "SendRemoteMessage")]
        public static extern bool SendRemoteMessage(System.IntPtr m_Object, int clientId, int messageType, ref int returnCode, string inputXML, System.Text.StringBuilder outputXML, uint sizeOfOutputXML);

        [DllImport(libPath, EntryPoint = "deleteManagedCVAnalyticsOperation")]
        public static extern void deleteManagedCVAnalyticsOperation(System.IntPtr m_Object);

        /// <summary>
        /// Creates one native object per instance; the returned pointer is stored without a zero
        /// check and used by all later calls.
        /// </summary>
        public ManagedCVAnalyticsOperation()
        {
            if (ReflectionUtil.IsWindows())
            {
                m_ManagedCVAnalyticsOperation = ManagedCVAnalyticsOperation.createManagedCVAnalyticsOperation();
            }
            else
            {
                m_ManagedCVAnalyticsOperation = ManagedCVAnalyticsOperationLinux.createManagedCVAnalyticsOperation();
            }
        }

        /// <summary>
        /// returnCode is passed by ref so the native status lands directly in the caller's
        /// variable; the native bool is returned unchanged.
        /// </summary>
        public bool BringDownCloudAnalyticsService(int clientId, int clusterType, ref int returnCode)
        {
            bool bRet = false;

            if (ReflectionUtil.IsWindows())
            {
                bRet = BringDownCloudAnalyticsService(m_ManagedCVAnalyticsOperation, clientId, clusterType, ref returnCode);
            }
            else
            {
                bRet = ManagedCVAnalyticsOperationLinux.BringDownCloudAnalyticsService(m_ManagedCVAnalyticsOperation, clientId, clusterType, ref returnCode);
            }

            // After the field is read, this could otherwise become unreachable during the native
            // call, and the finalizer could delete the object the call is still using.
            System.GC.KeepAlive(this);

            return bRet;
        }

        /// <summary>
        /// Same pattern as BringDownCloudAnalyticsService, with inputXML marshaled as an input
        /// string.
        /// </summary>
        public bool BringUpCloudAnalyticsService(int clientId, int clusterType, ref int returnCode, string inputXML)
        {
            bool bRet = false;

            if (ReflectionUtil.IsWindows())
            {
                bRet = BringUpCloudAnalyticsService(m_ManagedCVAnalyticsOperation, clientId, clusterType, ref returnCode, inputXML);
            }
            else
            {
                bRet = ManagedCVAnalyticsOperationLinux.BringUpCloudAnalyticsService(m_ManagedCVAnalyticsOperation, clientId, clusterType, ref returnCode, inputXML);
            }

            System.GC.KeepAlive(this);

            return bRet;
        }

        /// <summary>
        /// oJobId and oErrorCode hold whatever the native call wrote; oErrorMessage is always
        /// replaced by the buffer text, which may be empty.
        /// </summary>
        public bool StartIndexAutoscaleJob(long indexServerClientId, long destNodeClientId, ref ulong oJobId, ref int oErrorCode, ref string oErrorMessage)
        {
            // 1048576 characters (1 MiB); the same number sizes the buffer and is passed as its
            // length, so the native side knows how much it may write.
            uint UI_SIZE_ERR_MSG = 1048576;

            // StringBuilder capacity is an int, hence the conversion; 1048576 fits easily.
            System.Text.StringBuilder psErrorMessage = new System.Text.StringBuilder(Convert.ToInt32(UI_SIZE_ERR_MSG));

            bool bRet = false;

            if (ReflectionUtil.IsWindows())
            {
                bRet = StartIndexAutoscaleJob(m_ManagedCVAnalyticsOperation, indexServerClientId, destNodeClientId, ref oJobId, ref oErrorCode, psErrorMessage, UI_SIZE_ERR_MSG);
            }
            else
            {
                bRet = ManagedCVAnalyticsOperationLinux.StartIndexAutoscaleJob(m_ManagedCVAnalyticsOperation, indexServerClientId, destNodeClientId, ref oJobId, ref oErrorCode, psErrorMessage, UI_SIZE_ERR_MSG);
            }

            System.GC.KeepAlive(this);

            // Copied whether or not the call succeeded, so callers must read bRet and oErrorCode
            // to know what the text means.
            oErrorMessage = psErrorMessage.ToString();

            return bRet;
        }

        /// <summary>
        /// Sends inputXML as messageType to clientId and returns the native reply in outputXML,
        /// using the same 1 MiB buffer scheme as StartIndexAutoscaleJob.
        /// </summary>
        public bool ciSendRemoteMessage(int clientId, int messageType, ref int returnCode, string inputXML, ref string outputXML)
        {
            uint UI_SIZE_OUTPUT_XML = 1048576;

            System.Text.StringBuilder psOutputXML = new System.Text.StringBuilder(Convert.ToInt32(UI_SIZE_OUTPUT_XML));

            bool bRet = false;

            if (ReflectionUtil.IsWindows())
            {
                bRet = SendRemoteMessage(m_ManagedCVAnalyticsOperation, clientId, messageType, ref returnCode, inputXML, psOutputXML, UI_SIZE_OUTPUT_XML);
            }
            else
            {
                bRet = ManagedCVAnalyticsOperationLinux.SendRemoteMessage(m_ManagedCVAnalyticsOperation, clientId, messageType, ref returnCode, inputXML, psOutputXML, UI_SIZE_OUTPUT_XML);
            }

            System.GC.KeepAlive(this);

            outputXML = psOutputXML.ToString();

            return bRet;
        }

        #region IDisposable Support
        /// <summary>
        /// Set once the native object is deleted, so a second Dispose or a later finalizer run does
        /// not delete the same pointer again.
        /// </summary>
        private bool disposedValue = false;

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not consulted: the native object is unmanaged, so it is freed
            // the same way from Dispose and from the finalizer.
            if (!disposedValue)
            {
                if (ReflectionUtil.IsWindows())
                {
                    ManagedCVAnalyticsOperation.deleteManagedCVAnalyticsOperation(m_ManagedCVAnalyticsOperation);
                }
                else
                {
                    ManagedCVAnalyticsOperationLinux.deleteManagedCVAnalyticsOperation(m_ManagedCVAnalyticsOperation);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees the native object when the instance is collected without Dispose having been
        /// called.
        /// </summary>
        ~ManagedCVAnalyticsOperation()
        {
            Dispose(false);
        }
        #endregion
    }
}
