/*
 * Declares P/Invoke entry points into one native shared library. A caller gets an opaque handle
 * from createManagedCVAnalyticsOperation and passes it as the first argument to every other call.
 * The other calls bring a cloud analytics service down or up, start an index autoscale job, or
 * send a remote message. The handle is released with deleteManagedCVAnalyticsOperation. Each call
 * reports success through its bool return, with codes, job ids and text coming back through ref
 * and buffer parameters.
 */
namespace CVCICliWrapper
{
    using System;
    using System.Text;
    using System.Runtime.InteropServices;

    // Wrapper for Name Spaces

    // Using TaskMgr definitions.
    using TMMsgMsg;

    // Using VSINCLoud definitions
    using IndexGatewayManagementOperations;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using System.Data.SqlTypes;


    /// <summary>
    /// Class of LInux managed wrapper to publish operations.
    /// </summary>
    internal static class ManagedCVAnalyticsOperationLinux
    {
        /// <summary>
        /// Every import in this class names this one library, which the runtime loads on the first
        /// call to any of them.
        /// </summary>
        private const string unixLibPath = @"../Base64/libcvDM2MRetrieveIndexingMetaData.so";

        // Create Managed Op.
        [DllImport(unixLibPath, EntryPoint = "createManagedCVAnalyticsOperation")]
        public static extern IntPtr createManagedCVAnalyticsOperation();

        /// <summary>
        /// The native result code is written back through returnCode; the bool return alone does
        /// not carry that code.
        /// </summary>
        [DllImport(unixLibPath, EntryPoint = "BringDownCloudAnalyticsService")]
        public static extern bool BringDownCloudAnalyticsService(
            IntPtr mObject,
            int clientId,
            int clusterType,
            ref int returnCode);

        /// <summary>
        /// Unlike the bring-down call, this one also sends an input XML string, marshalled as a
        /// null-terminated ANSI string.
        /// </summary>
        [DllImport(unixLibPath, EntryPoint = "BringUpCloudAnalyticsService")]
        public static extern bool BringUpCloudAnalyticsService(
            IntPtr m_Object,
            int clientId,
            int clusterType,
            ref int returnCode,
            [MarshalAs(UnmanagedType.LPStr)] string inputXML
            );

        /// <summary>
        /// The caller allocates the error buffer and passes its capacity as sizeOfOutErrorMessage,
        /// for example new StringBuilder(1024) with 1024. On return, oJobId and oErrorCode hold the
        /// values the native code wrote.
        /// </summary>
        [DllImport(unixLibPath, EntryPoint = "StartIndexAutoscaleJob")]
        public static extern bool StartIndexAutoscaleJob(
            IntPtr m_Object,
            long indexServerClientId,
            long destNodeClientId,
            ref ulong oJobId,
            ref int oErrorCode,
            StringBuilder oErrorMessage,
            uint sizeOfOutErrorMessage);

        /// <summary>
        /// outputXML is filled by native code up to sizeOfOutputXML characters, so the
        /// StringBuilder capacity must be at least the size passed.
        /// </summary>
        [DllImport(unixLibPath, EntryPoint = "SendRemoteMessage")]
        public static extern bool SendRemoteMessage(
            IntPtr m_Object,
            int clientId,
            int messageType,
            ref int returnCode,
            [MarshalAs(UnmanagedType.LPStr)] string inputXML,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder outputXML, uint sizeOfOutputXML);

        // Delete Managed Op.
        [DllImport(unixLibPath, EntryPoint = "deleteManagedCVAnalyticsOperation")]
        public static extern void deleteManagedCVAnalyticsOperation(IntPtr m_Object);
    }
}
