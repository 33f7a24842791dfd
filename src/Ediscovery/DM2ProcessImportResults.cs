/*
 * Posts the import data as XML to a target URL and copies the import state parsed from the reply
 * into public fields. The caller builds the object, calls Execute, then reads token, counts, job
 * state and error details. Execute returns false without posting when the URL is blank or no
 * name-value pairs exist, and also returns false when the post reports an error or the reply is
 * blank.
 */
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using XmlManagedMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public class DM2ProcessImportResults
    {

        private string importTargetUrl;
        private NameValueMaps importData;
        public Int64 succeededDocs = 0;
        public Int64 failedDocs = 0;
        public Int64 totalDocs = 0;
        public string token;
        public string errorMsg;
        /// <summary>
        /// Set from DateTime.Now once a reply is parsed, not when the request is sent.
        /// </summary>
        public int startTime = 0;
        public int errorCode = 0;
        public SEJobState jobState;

        public DM2ProcessImportResults(string importTargetUrl, NameValueMaps importData)
        {
            this.importTargetUrl = importTargetUrl;
            this.importData = importData;
        }

        public Boolean Execute()
        {
            string methodName = "DM2ProcessImportResults:ExecuteAndProcess";

            string error = string.Empty;

            bool retVal = false;
            // A null importData or nameValues makes the comparison null, which counts as false, so
            // nothing is posted.
            if (!string.IsNullOrWhiteSpace(this.importTargetUrl) && this.importData?.nameValues?.Count > 0)
            {
                LogUtil.getLogger().DebugLvl(methodName, 5, string.Format("Target url is [{0}] and data is [{1}]",
                    this.importTargetUrl, this.importData), new object[] { });

                string postResponse = HttpUtil.Post(this.importTargetUrl, XMLEncoder.encode(this.importData), "application/xml", ref error, true, false);

                // Any non-blank error ends the call, leaving every field at its prior value.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Error occurred [" + error + "]", new object[] { });
                    return retVal;
                }

                if (!string.IsNullOrWhiteSpace(postResponse))
                {
                    LogUtil.getLogger().DebugLvl(methodName, 5, "Response [" + postResponse + "]", new object[] { });
                    CvSolrIndexImportState importState = new CvSolrIndexImportState();
                    XmlManagedMsg.XMLDecoder.ReadXml(postResponse, importState);
                    this.startTime = EDiscoveryFileHandling.DateTimeToUnixTimeStamp(DateTime.Now);
                    // Missing elements fall back to an empty string, zero or SE_JOB_STATE_NEW, so
                    // a sparse reply still succeeds.
                    this.token = importState?.importToken ?? "";
                    this.succeededDocs = importState?.succeededDocs ?? 0;
                    this.failedDocs = importState?.failedDocs ?? 0;
                    this.totalDocs = importState?.totalDocs ?? 0;
                    this.jobState = importState?.importJobState ?? SEJobState.SE_JOB_STATE_NEW;
                    this.errorCode = importState?.error?.errorCode ?? 0;
                    this.errorMsg = importState?.error?.errLogMessage ?? "";
                    // True only means a reply was parsed; errorCode and failedDocs still need
                    // checking.
                    retVal = true;
                }
            }

            return retVal;
        }
    }
}
