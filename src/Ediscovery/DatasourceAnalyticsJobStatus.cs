/*
 * Fetches the analytics job status for a data source. Invalid ids are thrown as an
 * EDiscoveryCreationException, while failures from DatasourceCrawlStatus are only logged and
 * produce a null result.
 */
using System;

namespace com.pelvevel.biz.Ediscovery
{
    public class DatasourceAnalyticsJobStatus
    {
        public DatasourceAnalyticsJobStatus() { 
        }

        public DM2ContentIndexingMsg.SEJobResp GetAnalyticsJobStatus(int userId, int datasourceId, int localeId)
        {
            DM2ContentIndexingMsg.SEJobResp jobResp = null;

            // A locale id of 0 is accepted, while user and data source ids must be positive.
            if (userId <= 0 || datasourceId <= 0 || localeId < 0)
            {
                throw new global::com.pelvevel.biz.Ediscovery.EDiscoveryCreationException((int)ErrorsMsg.CvEDiscoveryException.E_INVALID_PARAMETER,
                    String.Format("Invalid user id: [{0}] or datasource id: [{1}] or locale id: [{2}]", userId, datasourceId, localeId));
            }

            try
            {
                jobResp = (new global::com.pelvevel.biz.sea.DatasourceCrawlStatus(userId, datasourceId, localeId)).GetDSJobResponse();
                   
            }
            catch (Exception exp)
            {
                // A CustomException keeps its own code and message; any other exception is logged
                // as E_FAILED_TO_GET_ANALYTICS_STATUS with a generic message.
                int errorCode = (exp is DM2WebLib.CustomException) ? ((DM2WebLib.CustomException)exp).ErrorCode : (int)ErrorsMsg.CvSearchException.E_FAILED_TO_GET_ANALYTICS_STATUS;
                String errorMsg = (exp is DM2WebLib.CustomException) ? ((DM2WebLib.CustomException)exp).Message :
                    String.Format("Failed to get analytics job status for this datasource: {0}", datasourceId);

                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("DatasourceAnalyticsJobStatus:GetAnalyticsJobStatus", 1,
                    String.Format("errorCode: [{0}], errorMessage: [{1}]", errorCode, errorMsg));
            }

            // Null when the status lookup threw, so callers must check before using the response.
            return jobResp;
        }
    
       

    } // end of class DatasourceAnalyticsJobStatus
}
