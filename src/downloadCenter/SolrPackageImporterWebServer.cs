/*
 * Keeps a Solr download-center index in step with the DCPackages table. Callers set PackageIDs,
 * PkgPlatformMapIDs, opType and softDelete, then call executeSP. Depending on opType, it wipes the
 * index and reads every package row, reads only the rows to re-index after removing old documents,
 * or handles a deletion; the result is a reader over those rows, or null. Removals go through
 * deletePackages or deleteAllPackages, which build Solr delete-by-query XML and send it through
 * POSTDataString. getPackageTimeStamp asks the select handler for a package and parses
 * modifiedtime, falling back to createtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.sea;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.downloadCenter
{
    public class SolrPackageImporterWebServer:com.pelvevel.biz.sea.BaseDataProvider
    {
        /// <summary>
        /// The T and Z are escaped, so they must appear literally in the value. getNodeValueAsTime
        /// reads the value as UTC.
        /// </summary>
        public static readonly String SOLR_DATE_FORMAT_STRING = "yyyy-MM-dd\\THH:mm:ss\\Z";
        public static readonly String DC_FULL_RUN_STATUS = "DC_FULL_RUN_STATUS";
        protected ExtendedHostInfo hostInfo;
        /// <summary>
        /// Comma-separated ID list. It is split on ',' for Solr deletes and passed to
        /// dbo.SplitIDString inside SQL text.
        /// </summary>
        public string PackageIDs;
        public string PkgPlatformMapIDs;
        /// <summary>
        /// Chooses the branch in executeSP. The constructor defaults it to FullImport.
        /// </summary>
        public DcOperationType opType;
        /// <summary>
        /// Used only by the Delete branch: true reads the listed rows back, false removes their
        /// Solr documents directly.
        /// </summary>
        public bool softDelete;

        /// <summary>
        /// Read once, when the type is first used; the default is 600000 ms, or ten minutes. Only
        /// the timestamp lookup request uses it.
        /// </summary>
        private static int importHTTPTimeout = DM2WebDB.dmSetting.GetIntegerDMSetting("DOWNLOAD_CENTER_HANDLER_TIMEOUT",600000);
        
        public SolrPackageImporterWebServer(ExtendedHostInfo hostInfo)
        {
            this.hostInfo = hostInfo;
            this.PackageIDs = String.Empty;
            this.PkgPlatformMapIDs = String.Empty;
            this.opType = DcOperationType.FullImport;
            this.softDelete = true;
            DataProviderType = com.pelvevel.biz.sea.DataProviderTypeEnum.DownloadCenter;
        }

        /// <summary>
        /// Any exception is logged and swallowed, so null means failure, a failed full wipe, or a
        /// hard delete, which reads no rows.
        /// </summary>
        public override CvSqlDataReader executeSP(string dbConnectionString)
        {
            CvSqlDataReader result = null;
            string query = String.Empty;

            String SOURCE_NAME = "SolrPackageImporterWebServer : executeSp";

            GlobalInitializer.getLogger().DebugLvl(SOURCE_NAME, 2,
                                                   "Performing operation {0} on Download center", this.opType.ToString());

            try
            {
                switch (this.opType)
                {
                    case DcOperationType.FullImport:
                        // Rows are read only when the Solr wipe request reports success; otherwise
                        // result stays null.
                        if (deleteAllPackages())
                        {
                            query = "SELECT * FROM DCPackages WITH (NOLOCK)";
                            result = new dbDatasourceHandler().BuildSqlDataReaderForQuery(dbConnectionString, query);
                        }
                        break;
                    case DcOperationType.Import:
                        // The SQL takes all mapping IDs of the given packages except the listed
                        // ones. For example, with PackageIDs "5", mappings 10, 11 and 12 for
                        // package 5, and PkgPlatformMapIDs "11", it reads rows for 10 and 12.
                        var selectPkgPlatformMapIDsString = String.Format("SELECT _ID packageplatformmappingid FROM dbo.SplitIDString('{0}')", EscapeSqlLiteral(this.PkgPlatformMapIDs));
                        var selectPkgPlatformMapIDs = String.Format("SELECT packageplatformmappingid FROM DCPackagePlatform WITH (NOLOCK) WHERE PackageId IN(SELECT _ID FROM dbo.SplitIDString('{0}'))", EscapeSqlLiteral(this.PackageIDs));
                        var diffQuery = String.Format("{0} except {1}", selectPkgPlatformMapIDs, selectPkgPlatformMapIDsString);
                        query = String.Format("select * from DCPackages WITH (NOLOCK) where packageplatformmappingid in ({0})", diffQuery);
                        result = new dbDatasourceHandler().BuildSqlDataReaderForQuery(dbConnectionString, query);

                        // remove existing import data if replace or update
                        if (this.PkgPlatformMapIDs.Length > 0)
                        {
                            // The delete query also matches packageid, so every Solr document of
                            // these packages goes, with a commit, not only the listed mappings.
                            deletePackages(this.PackageIDs.Split(',').ToList(), this.PkgPlatformMapIDs.Split(',').ToList(), true);
                        }
                        break;
                    case DcOperationType.Delete:
                        if (this.softDelete)
                        {
                            // Soft delete returns the listed mapping rows to the caller instead of
                            // removing their Solr documents here.
                            var selectPkgPlatformMapIDsDel = String.Format("SELECT _ID packageplatformmappingid FROM dbo.SplitIDString('{0}')", EscapeSqlLiteral(this.PkgPlatformMapIDs));
                            query = String.Format("select * from DCPackages WITH (NOLOCK) where packageplatformmappingid in ({0})", selectPkgPlatformMapIDsDel);
                            result = new dbDatasourceHandler().BuildSqlDataReaderForQuery(dbConnectionString, query);
                        }
                        else
                        {
                            deletePackages(this.PackageIDs.Split(',').ToList(), this.PkgPlatformMapIDs.Split(',').ToList(), true);
                        }

                        // Readme previews of the listed mappings are removed in both soft and hard
                        // delete.
                        PackageReadmePreview.DeleteReadmePreview(this.PkgPlatformMapIDs.Split(',').ToList(), false);
                        break;
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(SOURCE_NAME, 1, "Error in executeSp function: {0}", ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Doubling single quotes keeps an ID list inside its quoted T-SQL literal, so "1'2"
        /// becomes "1''2". A null value is returned as is.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one OR query over both ID kinds. For example, packageIds ["5"] and
        /// platformPackageIds ["10","11"] give "(packageid:5 OR packageplatformmappingid:10 OR
        /// packageplatformmappingid:11)". With no non-blank IDs it returns true and sends nothing.
        /// </summary>
        internal bool deletePackages(List<string> packageIds, List<string> platformPackageIds, bool commit = false)
        {
            string deletionQuery = String.Empty;

            var ql = QueryLayerFactory.GetQueryLayer(SearchProvider.Solr
                                                        , QueryLayerType.DownloadCenter, false, false); ;

            // ACL filter will not be applied as this is not doing a search

            packageIds = packageIds.Where(x => !String.IsNullOrWhiteSpace(x)).ToList();
            platformPackageIds = platformPackageIds.Where(x => !String.IsNullOrWhiteSpace(x)).ToList();

            if (packageIds.Count > 0)
            {
                // Blank entries, such as the one from splitting an empty string, are dropped above;
                // the remaining IDs are placed into the Solr query as given.
                packageIds = packageIds.Select(x => string.Format("{0}:{1}", "packageid", x)).ToList();
                deletionQuery = String.Join(" OR ", packageIds);
            }

            if (platformPackageIds.Count > 0)
            {
                // Adds the package clauses and an OR first only when there are any, so the query
                // never starts with a bare OR.
                string preConnector = deletionQuery.Length == 0 ? string.Empty : String.Format("{0} OR ", deletionQuery);

                deletionQuery = String.Format("{0}{1}",
                                            preConnector,
                                            String.Join(" OR ",
                                                platformPackageIds.Select(x => string.Format("{0}:{1}", "packageplatformmappingid", x)).ToList()
                                            )
                );
            }

            if (deletionQuery.Length > 0)
            {
                // The parentheses group the OR clauses as one delete-by-query in Solr's XML update
                // format.
                String requestBody = String.Format("<delete><query>({0})</query></delete>", deletionQuery);
                return POSTDataString(requestBody, "application/xml", commit);
            }
            return true;
        }

        /// <summary>
        /// post the body string
        /// </summary>
        /// <param name="postBody"></param>
        /// <param name="contentType"></param>
        /// <param name="commit"></param>
        /// <returns></returns>
        internal override bool POSTDataString(string postBody, string contentType = "application/json", bool commit = false)
        {
            // The commit flag is sent as lowercase "true" or "false" in the query string of the
            // update handler URL.
            var updateUrl = String.Format("{0}?commit={1}", SolrPackageImport.getUrlForUpdateHandler(hostInfo),
                                                       commit.ToString().ToLower());
            bool success = true;

            string error = String.Empty;

            DM2WebLib.HttpUtil.Post(updateUrl, postBody, contentType, ref error, true, false);

            // Success depends only on whether Post filled the error text; the response body is not
            // examined.
            if (!String.IsNullOrWhiteSpace(error))
            {
                GlobalInitializer.getLogger().DebugLvl("SolrPackageImporterWebServer::POSTDataArrayToUrl", 1, error ?? "");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Helper function which returns the timestamp of a package
        /// </summary>
        /// <param name="selectHandlerUrl"></param>
        /// <returns></returns>
        private DateTime getPackageTimeStamp(string selectHandlerUrl)
        {
            // DateTime.MinValue stands for "unknown" all through this lookup, both here and for
            // callers.
            var timestamp = DateTime.MinValue;
            try
            {
                GlobalInitializer.getLogger().DebugLvl("SolrPackageImporter::getPackageTimeStamp", 4,
                       "Invoking select handler: [{0}]", selectHandlerUrl);

                // Uses importHTTPTimeout, so a slow select handler can block this call for up to
                // that many milliseconds.
                var request = (HttpWebRequest)WebRequest.Create(selectHandlerUrl);
                request.Timeout = importHTTPTimeout;

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    string responseXml = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    // Warning: For empty result, SOLR response does not have doc node
                    // If no docs are present, return earlier with default value
                    if (!String.IsNullOrEmpty(responseXml))
                    {
                        // Fetch the result node
                        var docNode = DM2WebLib.Utils.XmlUtil.PrepareXmlDocument(responseXml).CreateNavigator().SelectSingleNode("response/result[@name='response']");

                        // The XPath expects Solr's XML response layout: a response root and a
                        // result element named "response".
                        if (docNode != null)
                        {
                            // Extract modified time
                            timestamp = getNodeValueAsTime(docNode, "modifiedtime");

                            // If not found, extract create time
                            if (timestamp == DateTime.MinValue)
                            {
                                timestamp = getNodeValueAsTime(docNode, "createtime");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and XML errors end up here, and MinValue is returned.
                GlobalInitializer.getLogger().logException("SolrPackageImporter::getPackageTimeStamp", ex);
            }

            // MinValue at this point means the fetch failed, there was no doc, or neither date
            // field parsed.
            if (timestamp == DateTime.MinValue)
            {
                GlobalInitializer.getLogger().DebugLvl("SolrPackageImporter::getPackageTimeStamp", 1,
                                 "Select handler of package for which either create time or modified time could not be determined is [{0}]", selectHandlerUrl);
            }

            return timestamp;
        }

        /// <summary>
        /// Get the timestamp for a given package
        /// Modified time is returned if it exists else create time
        /// System requires this parameter for purging old indices to the appropriate timeframe
        /// </summary>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public DateTime getPackageTimeStamp(int packageId)
        {
            // Builds a URL such as "…?q=packageid:42"; the package number goes into the Solr query
            // as given.
            string selectHandlerUrl = string.Format("{0}?q={1}:{2}", SolrPackageImport.getUrlForSelectHandler(hostInfo),
                                                                     "packageid", packageId);

            return getPackageTimeStamp(selectHandlerUrl);
        }

        /// <summary>
        /// Get date time value of a field from a result node
        /// </summary>
        /// <param name="resultNode"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private DateTime getNodeValueAsTime(System.Xml.XPath.XPathNavigator resultNode, string fieldName)
        {
            var timestamp = DateTime.MinValue;
            // Only the first doc in the result is looked at, so when several documents match, the
            // first one's date is used.
            var valueNode = resultNode.SelectSingleNode(String.Format("doc/date[@name='{0}']", fieldName));

            // If found, attempt to determine timestamp by parsing the value
            if (valueNode != null)
            {
                var timeString = valueNode.Value;

                GlobalInitializer.getLogger().DebugLvl("SolrPackageImporter::getNodeValueAsTime", 4,
                                 "Parsing date time value [{0}] for field: [{1}]", timeString, fieldName);

                try
                {
                    // AssumeUniversal reads the text as UTC but gives back a local-kind value. The
                    // next line turns it back into UTC.
                    timestamp = DateTime.ParseExact
                        (timeString, SOLR_DATE_FORMAT_STRING, null, DateTimeStyles.AssumeUniversal);

                    timestamp = timestamp.ToUniversalTime();
                }
                catch
                {
                    // A parse failure leaves MinValue, which makes getPackageTimeStamp try
                    // createtime next.
                    GlobalInitializer.getLogger().DebugLvl("SolrPackageImporter::getNodeValueAsTime", 1,
                                 "Failed to Parse date time string [{0}] obtained from SOLR", timeString);
                }
            }

            return timestamp;
        }

        /// <summary>
        /// Delete all packages from packages table
        /// </summary>
        public bool deleteAllPackages()
        {
            //Delete all readme preview
            PackageReadmePreview.DeleteReadmePreview(null, true);

            //Delete all packages
            string requestBody = "<delete><query>*:*</query></delete>";
            // Readme previews are removed first, then every document matches *:*. No commit is
            // requested, so Solr shows the wipe only after a later commit.
            return POSTDataString(requestBody, "application/xml", false);
        }
    }
}
