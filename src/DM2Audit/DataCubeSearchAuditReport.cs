/*
 * Collects details of a search request and its response and posts them as a record to the
 * compliance-audit data source. Add checks that reporting is enabled. On the caller's thread it
 * captures the job id, thread id, logged-in user and client address, and then hands everything to
 * AddInternal on a background task. AddInternal fills the DataCubeSearchPushData from those
 * values, from the request body and from the Solr response parsed by ParseResponse. It then builds
 * an update URL on the same Solr host and posts the record with ComplianceReport.PostDataToUrl.
 * Errors are logged and never passed back to the caller.
 */
using System;
using System.Text;
using com.pelvevel.biz.DM2Audit;
using DM2WebDB;
using DM2ContentIndexingDataContract;
using DM2WebLib.Utils;
using DM2WebLib;
using DM2ContentIndexingMsg;
using System.Net;
using System.Xml;
using System.Threading;
using System.Collections.Specialized;
using System.Web;
using System.Linq;
using com.pelvevel.biz.security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Threading.Tasks;
using CVCRISSchemaWrapper;
using cvOss;
using CvEntitiesMsg;

namespace com.pelvevel.biz.DM2Audit
{
    public class DataCubeSearchAuditReport
    {

        public static void Add(int currentUserId, DataCubeSearchPushData pushData, DM2WebLib.HttpUtil.HttpReq httpReq, DM2WebLib.HttpUtil.HttpResp httpResp)
        {
            try
            {
                // Reading Instance here creates the singleton if needed, so the enabled check uses
                // the key set by its constructor.
                if (ComplianceReport.Instance.IsComplianceReportEnabled())
                {
                    // These values are read before Task.Run so that the record holds the calling
                    // thread's job, thread, user and header rather than those of the pool thread
                    // the task runs on.
                    ulong jobId = ThreadSpecific.JobId;
                    int threadId = Thread.CurrentThread.ManagedThreadId;
                    LogInInfo.GetLoggedInUserInfo(out UserEntity user);
                    string clientIP = TokenHelper.GetWebRequestHeaderValue("client-location");
                    // The task is not awaited, so Add returns without waiting for the post, and
                    // the caller never sees its outcome.
                    Task.Run(() =>
                    {
                        AddInternal(currentUserId, threadId, jobId, pushData, user, clientIP, httpReq, httpResp);
                    }
                        );
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("DataCubeSearchAuditReport:Add", e);
            }
        }
        private static void AddInternal(int currentUserId, int threadId, ulong threadSpecificJobId, DataCubeSearchPushData pushData
            , UserEntity user, string clientIP , DM2WebLib.HttpUtil.HttpReq httpReq, DM2WebLib.HttpUtil.HttpResp httpResp)
        {
            string methodName = "DataCubeSearchAuditReport:AddInternal";
            try
            {
                /* Populate thread specific attribute */
                pushData.ThreadId = threadId;
                // Job id priority: the captured thread-specific id when it is nonzero, otherwise
                // the logger's oJobId when positive, otherwise whatever pushData already held.
                if (threadSpecificJobId > 0)
                {
                    pushData.JobId = threadSpecificJobId;
                }
                else if (LogUtil.getLogger() != null && LogUtil.getLogger().oJobId > 0)
                {
                    pushData.JobId = LogUtil.getLogger().oJobId;
                }

                // With no logged-in user, LoggedInUser is set to "Unknown" and the other LoggedIn
                // fields keep their prior values.
                if (user != null)
                {
                    pushData.LoggedInUser = user.userName;
                    pushData.LoggedInUserGuid = user.userGUID;
                    pushData.LoggedInUserId = user.userId;
                    pushData.LoggedInEmail = dmSecurity.GetUserEmailFromUserId(user.userId);
                }
                else
                {
                    pushData.LoggedInUser = "Unknown";
                }

                // The time is taken when the background task runs, not when the search request
                // arrived.
                pushData.SearchTime = DateTime.UtcNow;
                if (!string.IsNullOrWhiteSpace(clientIP))
                {
                    pushData.ClientAddress = clientIP;
                }

                // UserGuid and UserName are filled only when the lookup succeeds for a positive
                // id.
                if (currentUserId > 0)
                {
                    string guid = null;
                    string logonUserName = null;
                    if(dmSecurity.GetUserInfo(ref currentUserId, ref guid, ref logonUserName))
                    {
                        pushData.UserGuid = guid;
                        pushData.UserName = logonUserName;
                    }
                }
                if (httpReq != null)
                {
                    // The body is parsed as a query string, so for example "q=foo&rows=20" gives
                    // Keyword "foo" and Rows 20. A rows value of "0" or "abc" leaves Rows
                    // unchanged.
                    pushData.QueryUrl = string.Format("{0}?{1}", httpReq.inputUrl, httpReq.bodyData);
                    pushData.IsSearchReq = true;
                    NameValueCollection query = null;
                    query = HttpUtility.ParseQueryString(httpReq.bodyData ?? String.Empty);
                    string keyword = null;
                    int rows = 0;
                    keyword = query["q"];
                    if(keyword != null)
                    {
                        pushData.Keyword = keyword;
                    }
                    
                    if (query["rows"] != null && int.TryParse(query["rows"], out rows) && rows > 0)
                    {
                        pushData.Rows = rows;
                    }

                  
                }

                if (httpResp != null)
                {
                    // QueryTimeInSeconds divides by 1000d to keep fractions, so 1500 ms becomes
                    // 1.5.
                    pushData.HttpStatusCode = httpResp.statusCode.ToString();
                    // Convert to seconds from milliseconds
                    pushData.QueryTimeInSeconds = httpResp.elapsedTimeInMilliSeconds / 1000d;
                    ParseResponse(httpResp.responseString, pushData);
                }

                // The record is posted only when a Solr URL can be derived from the request's
                // input URL; otherwise a debug message is logged and nothing is sent.
                if (httpReq != null && httpReq.inputUrl != null && httpReq.inputUrl.Length > 0)
                {
                    // Uses the first "/solr" in the URL. An index of 0 fails the check, so the URL
                    // needs something before "/solr".
                    int solrPartStartIndex = httpReq.inputUrl.IndexOf("/solr");
                    if(solrPartStartIndex > 0)
                    {
                        string kUrl = string.Format("{0}/solr/{1}/{2}", httpReq.inputUrl.Substring(0, solrPartStartIndex), DM2ContentIndexingDataContract.SEDSType.ComplianceAudit.ToString(), "update");
                        ComplianceReport.Instance.PostDataToUrl(pushData, kUrl);
                    }
                    else
                    {
                        
                        LogUtil.getLogger().DebugLvl(methodName, 1, "Invalid url format for data source Id [{0}]", pushData.DataSourceId.ToString());
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Could not get input url for data source Id [{0}]", pushData.DataSourceId.ToString());
                } 
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }

        /// <summary>
        /// It will parse the solr response for number Hits, fromoffset number field
        /// </summary>
        /// <param name="response"></param>
        /// <param name="pushData"></param>
        private static void ParseResponse(string response, DataCubeSearchPushData pushData)
        {

            // The format is chosen by the first character: "{" means JSON and "<" means XML.
            // Anything else, including leading whitespace, sets nothing.
            if (!string.IsNullOrWhiteSpace(response))
            {
                try
                {
                    if (response.StartsWith("{"))
                    {
                        // Json response
                        var jsonObject = JObject.Parse(response);
                        if(jsonObject["response"] != null)
                        {
                            // Reads numFound and start from the "response" object of a Solr JSON
                            // reply.
                            pushData.TotalHits = (long?)jsonObject["response"]["numFound"];
                            pushData.FromOffSet = (long?)jsonObject["response"]["start"];
                        }
                    }
                    else if (response.StartsWith("<"))
                    {

                        XmlDocument xmlDoc = new XmlDocument();
                        // With the resolver set to null, no external resources are fetched while
                        // the XML loads.
                        xmlDoc.XmlResolver = null;
                        // Newlines are removed before loading the XML.
                        xmlDoc.LoadXml(new StringBuilder(response).Replace("\n", "").ToString());

                        // The XPath is evaluated relative to the document node, so it reads the
                        // numFound attribute of the result element under the root response
                        // element.
                        var totalHits = GetXmlValue(xmlDoc, "response/result/@numFound");
                        if (totalHits != null)
                            pushData.TotalHits = Convert.ToInt64(totalHits);
                        var fromOffSet = GetXmlValue(xmlDoc, "response/result/@start");
                        if (fromOffSet != null)
                            pushData.FromOffSet = Convert.ToInt64(fromOffSet);
                    }
                }
                catch(Exception parseError)
                {
                    // Parse errors are logged at level 5, and any field set before the failure
                    // keeps its value.
                    LogUtil.getLogger().DebugLvl("DataCubeSearchAuditReport:ParseResponse", 5, "Exception while parsing with message [{0}]", parseError.Message);
                }
            }
        }

        /// <summary>
        /// Returns the InnerText of the first node the XPath matches, which is the value for an
        /// attribute, or null when nothing matches.
        /// </summary>
        private static object GetXmlValue(XmlNode xnData, string xpathquery)
        {
            object retval = null;
            XmlNode xnNode = xnData.SelectSingleNode(xpathquery);
            if (xnNode != null)
                retval = xnNode.InnerText;
            return retval;
        }
    }
}
