/*
 * Chooses between a full MethodDiag and MethodDiagNoLogs for one request, based on a registry
 * switch and the indexing client type of the application.
 */
namespace com.pelvevel.biz.search
{
    using Pelvevel.InfoRetrieval;
    using DM2WebDB;
    using DM2WebLib;

    //MethodDiagFactory - Factory class to create MethodDiag object based on client feature.
    public class MethodDiagFactory
    {
        /// <summary>
        /// Treats an appId of 0 or less as enabled without any lookup. Otherwise it looks up the
        /// client type and returns true only for the six listed types.
        /// </summary>
        private static bool GetIsOperationMonitorEnabled(int appId)
        {

            if(appId > 0)
            {
                IndexingClientType indexingClientType = new dmClient().GetIndexingClientType(appId);

                bool monitoringEnabled = indexingClientType == IndexingClientType.FS || indexingClientType == IndexingClientType.Exchange ||
                    indexingClientType == IndexingClientType.Exchange2010 || indexingClientType == IndexingClientType.SharePoint ||
                    indexingClientType == IndexingClientType.SharePointOnline || indexingClientType == IndexingClientType.CloudPaaS;
                return monitoringEnabled;
            }
            return true;
        }

        public static MethodDiag CreateMethodDiag(string function, EdgeOperationType opType, int appId, object req, object resp, string mutexName = "Mutex_Central_Index_", int timeout = 30000 * 60)
        {
            // MethodDiagNoLogs is chosen only when the registry switch is off and the client type
            // is not listed. Because && stops early, turning the switch on also skips the
            // client-type lookup.
            if (!dmConf.GetWebSearchServerRegistrySettingAsBoolean("sEnableOperationMonitor", false) && !GetIsOperationMonitorEnabled(appId))
            {
                return new MethodDiagNoLogs(function, opType, appId, req, resp, mutexName, timeout);
            }
            else
            {
                return new MethodDiag(function, opType, appId, req, resp, mutexName, timeout);
            }
        }
    }
}
