/*
 * Records each search in a compliance report, off the caller's thread. Add checks whether
 * reporting is enabled, reads the thread id, job id, logged-in user and "client-location" header
 * on the calling thread, then passes them with the criteria to AddInternal on a thread-pool task.
 * AddInternal builds a SearchPushData from the criteria's request and response. It fills in the
 * job id, user, client address, a source type taken from the criteria's runtime type, hit and
 * timing details, email, file, client and engine filters, and an XML encoding of the request with
 * its passwords blanked. It then posts the record to a reports-collection update URL derived from
 * the first logical-index CI server. Exceptions in both methods are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;

using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.security;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    using AppMsg = global::AppMsg;
    using DM2ContentIndexingMsg = global::DM2ContentIndexingMsg;
    /// <summary>
    /// Static-only helper: all state is the two filter-name sets and the type map, which are filled
    /// once during type initialisation and only read afterwards.
    /// </summary>
    public class SearchReportInfo
    {
        /// <summary>
        /// Keyed by the exact runtime type of the criteria object, so a subclass of a registered
        /// type is not found and falls back to its class name in AddInternal.
        /// </summary>
        private static Dictionary<Type, SearchSourceType> _searchTypeMap = null;
        /// <summary>
        /// Only filters whose field is one of these names reach SearchPushData; each name has a
        /// matching case in the email switch in AddInternal.
        /// </summary>
        private static HashSet<string> EMAIL_FILTERNAMES = new HashSet<string>() { "EMAIL_SUBJECT", "EMAIL_FROM", "EMAIL_CC",
                                                                                "EMAIL_TO", "EMAIL_BCC_ADMIN", "EMAIL_RECIPIENTLIST", 
                                                                                "EMAIL_ATTACHMENTNAME", "FOLDER" };
        /// <summary>
        /// EMAIL_SUBJECT is listed here as well because, inside a file filter, that field holds
        /// file names and is stored as FileName.
        /// </summary>
        private static HashSet<string> FILE_FILTERNAMES = new HashSet<string>() { "CI_URL", "EMAIL_SUBJECT" };
        /// <summary>
        /// Any exception while registering is swallowed, which leaves the types added before it in
        /// the map.
        /// </summary>
        static SearchReportInfo()
        {
            try
            {
                _searchTypeMap = new Dictionary<Type, SearchSourceType>();
                _searchTypeMap.Add(typeof(SolrComplianceSearchCriteria), SearchSourceType.ComplianceSearch);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.SolrDCAdminSearchCriteria), SearchSourceType.DownloadCenterAdmin);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.SolrDCEndUserSearchCriteria), SearchSourceType.DownloadCenter);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.SolrEndUserSearchCriteria), SearchSourceType.EndUser);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.SolrReviewsetSearchCriteria), SearchSourceType.ReviewSet);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.CentralIndexSearchCriteria), SearchSourceType.Edge);
                _searchTypeMap.Add(typeof(global::com.pelvevel.biz.search.SolrBrowseSearchCriteria), SearchSourceType.WebConsole);
            }
            catch (Exception) { }
        }


        private static Dictionary<Type, SearchSourceType> SearchTypeMap
        {
            get { return _searchTypeMap; }
        }
        /// <summary>
        /// Entry point for callers. It returns straight away, and the report is built and posted
        /// later on a pool thread.
        /// </summary>
        public static void Add(BaseSearchCriteria searchCriteria)
        {
            try
            {
                // Checked first so that nothing is captured or queued when compliance reporting is
                // off.
                if (!ComplianceReport.Instance.IsComplianceReportEnabled())
                    return;

                // These values are read before Task.Run because the lambda runs on a pool thread;
                // ManagedThreadId in particular would otherwise be that of the pool thread, not
                // the request thread.
                var ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                var ThreadSpecificJobId = DM2WebLib.ThreadSpecific.JobId;
                CvEntitiesMsg.UserEntity LoggedInUser;
                LogInInfo.GetLoggedInUserInfo(out LoggedInUser);
                string clientIP = TokenHelper.GetWebRequestHeaderValue("client-location");
                // The task is not awaited. The criteria object stays shared with the caller while
                // AddInternal reads its request and responses.
                Task.Run(() =>
                {
                    AddInternal(ThreadId, ThreadSpecificJobId, searchCriteria, LoggedInUser, clientIP);
                });
            }
            catch (Exception exc)
            {
                // This catch only covers the capture and scheduling steps; failures inside the
                // task are handled by AddInternal's own catch.
                DM2WebLib.Utils.LogUtil.getLogger().logException("SearchReportInfo:Add", exc);
            }
        }

        /// <summary>
        /// Deep-copies an object by serialising it to XML in memory and reading it back. The
        /// runtime type is used so that members of a derived type are kept. Only members that
        /// XmlSerializer handles survive the copy, and the type needs a public parameterless
        /// constructor.
        /// </summary>
        private static T CloneForEncoding<T>(T source)
        {
            var serializer = new XmlSerializer(source.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                // Rewinds the stream so that Deserialize reads from the start of what was just
                // written.
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Runs on the pool thread. Every value that depends on the request thread arrives as a
        /// parameter; everything else is read from the criteria object.
        /// </summary>
        private static void AddInternal(int threadId, ulong threadSpecificJobId, BaseSearchCriteria searchCriteria, CvEntitiesMsg.UserEntity user, string clientIP)
        {
            string strMethodName = "SearchReportInfo:AddInternal";
            try
            {
                var searchType = searchCriteria.GetType();
                var searchReq = searchCriteria.SearchRequest;
                var resp = searchCriteria.SearchResponse;
                var downloadResp = searchCriteria.DownloadCenterResponse;

                SearchPushData searchPushData = new SearchPushData();
                searchPushData.ThreadId = threadId;
                // Job id precedence: the thread-specific id if positive, otherwise the logger's
                // oJobId if positive, otherwise the default. For example, an id of 0 and an oJobId
                // of 42 give JobId 42.
                if (threadSpecificJobId > 0)
                {
                    searchPushData.JobId = threadSpecificJobId;
                }
                else if (DM2WebLib.Utils.LogUtil.getLogger() != null && DM2WebLib.Utils.LogUtil.getLogger().oJobId > 0)
                    searchPushData.JobId = DM2WebLib.Utils.LogUtil.getLogger().oJobId;

                // A missing user still produces a record, with "Unknown" as the name and the id,
                // GUID and email left unset.
                if (user != null)
                {
                    searchPushData.LoggedInUser = user.userName;
                    searchPushData.LoggedInUserGuid = user.userGUID;
                    searchPushData.LoggedInUserId = user.userId;
                    searchPushData.LoggedInEmail = dmSecurity.GetUserEmailFromUserId(user.userId);
                }
                else
                    searchPushData.LoggedInUser = "Unknown";

                // Stamped when the task runs, in UTC, so it can trail the actual search slightly.
                searchPushData.SearchTime = DateTime.UtcNow;

                // A non-blank header wins. The session's stored IP is looked up only when the
                // header is blank and a session id exists. If both are missing, the blank header
                // value is stored.
                if (string.IsNullOrWhiteSpace(clientIP) && !string.IsNullOrEmpty(searchReq.sessionId))
                    searchPushData.ClientAddress = new dmUserSession().GetIPForSession(searchReq.sessionId);
                else
                    searchPushData.ClientAddress = clientIP;

                // Search source type.
                string searchSourceType = null;
                // The source type is the mapped enum name, with compliance searches narrowed to
                // CaseManager when the request is a case-manager search. For example,
                // SolrReviewsetSearchCriteria gives "ReviewSet", and an unmapped class gives its
                // own class name.
                if (SearchTypeMap.ContainsKey(searchType))
                {
                    var sourceType = SearchTypeMap[searchType];
                    if (sourceType == SearchSourceType.ComplianceSearch && SearchUtils.isCaseManagerSearch(searchReq))
                    {
                        searchSourceType = SearchSourceType.CaseManager.ToString();
                    }
                    else
                    {
                        searchSourceType = sourceType.ToString();
                    }
                }
                else
                {
                    searchSourceType = searchType.Name;
                }
                searchPushData.SearchSourceType = searchSourceType;


                DM2ContentIndexingMsg.GProcessingInfo processingInfo = null;
                // Download-center admin searches carry their processing details on
                // DownloadCenterResponse; every other source reads SearchResponse.
                if (searchPushData.SearchSourceType == SearchSourceType.DownloadCenterAdmin.ToString())
                {
                    processingInfo = downloadResp.proccessingInfo;
                }
                else
                {
                    processingInfo = resp.proccessingInfo;
                }

                // When no processing info exists, hits, timing, URL, offset and page size keep
                // their defaults.
                if (processingInfo != null)
                {
                    searchPushData.TotalHits = processingInfo.totalHits;
                    double timeTaken;
                    // The time is kept only when it parses and is positive, so "0" or a
                    // non-numeric string leaves QueryTimeInSeconds at its default.
                    if (double.TryParse(processingInfo.timeTakenSeconds, out timeTaken) && timeTaken > 0)
                        searchPushData.QueryTimeInSeconds = timeTaken;
                    searchPushData.QueryUrl = processingInfo.queryString;
                    searchPushData.IsSearchReq = true;
                    searchPushData.FromOffSet = processingInfo.fromResultOffset;
                    searchPushData.Rows = processingInfo.pageSize;
                    searchPushData.SearchRequestId = processingInfo.searchRequestId;
                }

                // A request id on the request overrides the id copied from the processing info
                // just above.
                if (!string.IsNullOrEmpty(searchReq.searchRequestID))
                {
                    searchPushData.SearchRequestId = searchReq.searchRequestID;
                }

                if (!string.IsNullOrEmpty(searchReq.sessionId))
                {
                    searchPushData.QuerySessionID = searchReq.sessionId;
                }

                if (searchReq != null)
                {
                    if (searchReq.userInformation != null)
                    {
                        searchPushData.UserGuid = (searchReq.userInformation).userGuid;
                        searchPushData.UserName = (searchReq.userInformation).userName;

                    }

                    #region Extracting advSearchGrp details

                    // The advanced search group supplies the optional raw query, keyword and
                    // filter lists below. Each of them is copied only when present and non-empty.
                    if (searchReq.advSearchGrp != null)
                    {
                        if (!string.IsNullOrEmpty(searchReq.advSearchGrp.rawQuery))
                        {
                            searchPushData.RawQuery = searchReq.advSearchGrp.rawQuery;
                        }

                        if (searchReq.advSearchGrp.cvSearchKeyword != null && !string.IsNullOrEmpty(searchReq.advSearchGrp.cvSearchKeyword.keyword))
                        {
                            searchPushData.Keyword = searchReq.advSearchGrp.cvSearchKeyword.keyword;
                        }

                        if (searchReq.advSearchGrp.emailFilter != null
                            && searchReq.advSearchGrp.emailFilter.Any())
                        {
                            // Flattens every filter of every email filter group, keeps only known
                            // field names that have values, and groups the value lists by field.
                            // For example, two EMAIL_FROM filters with [a] and [b, c] form one
                            // group.
                            var groupedListOfEmailFilter = searchReq.advSearchGrp.emailFilter
                                    .Where(item => item != null && item.filter != null && item.filter.filters != null)
                                    .SelectMany(item => item.filter.filters)
                                    .Where(item => EMAIL_FILTERNAMES.Contains(item.field)
                                                    && item.fieldValues != null
                                                    && item.fieldValues.values != null
                                                    && item.fieldValues.values.Any())
                                                    .GroupBy(item => item.field, item => item.fieldValues.values);
                            if (groupedListOfEmailFilter != null)
                            {
                                foreach (var emailFilter in groupedListOfEmailFilter)
                                {
                                    // Concatenates the group's value lists, so the example above
                                    // gives From = [a, b, c].
                                    List<string> currentList = emailFilter.SelectMany(item => item).ToList();
                                    // Each field name sets exactly one list property, and a later
                                    // group cannot overwrite an earlier one because GroupBy yields
                                    // each key once.
                                    switch (emailFilter.Key)
                                    {
                                        case "EMAIL_SUBJECT":
                                            searchPushData.Subject = currentList;
                                            break;
                                        case "EMAIL_FROM":
                                            searchPushData.From = currentList;
                                            break;
                                        case "EMAIL_CC":
                                            searchPushData.CC = currentList;
                                            break;
                                        case "EMAIL_TO":
                                            searchPushData.TO = currentList;
                                            break;
                                        case "EMAIL_BCC_ADMIN":
                                            searchPushData.BCC = currentList;
                                            break;
                                        case "EMAIL_RECIPIENTLIST":
                                            searchPushData.Recipient = currentList;
                                            break;
                                        case "EMAIL_ATTACHMENTNAME":
                                            searchPushData.AttachmentName = currentList;
                                            break;
                                        case "FOLDER":
                                            searchPushData.EmailFolder = currentList;
                                            break;
                                    }
                                }
                            }
                        }

                        if (searchReq.advSearchGrp.fileFilter != null
                            && searchReq.advSearchGrp.fileFilter.Any())
                        {
                            // Same pipeline as for email filters, applied to file filters with
                            // FILE_FILTERNAMES: CI_URL becomes FileFolder and EMAIL_SUBJECT
                            // becomes FileName.
                            var groupedListOfEmailFilter = searchReq.advSearchGrp.fileFilter
                                    .Where(item => item != null && item.filter != null && item.filter.filters != null)
                                    .SelectMany(item => item.filter.filters)
                                    .Where(item => FILE_FILTERNAMES.Contains(item.field)
                                                    && item.fieldValues != null
                                                    && item.fieldValues.values != null
                                                    && item.fieldValues.values.Any())
                                                    .GroupBy(item => item.field, item => item.fieldValues.values);
                            if (groupedListOfEmailFilter != null)
                            {
                                foreach (var emailFilter in groupedListOfEmailFilter)
                                {
                                    List<string> currentList = emailFilter.SelectMany(item => item).ToList();
                                    switch (emailFilter.Key)
                                    {
                                        case "CI_URL":
                                            searchPushData.FileFolder = currentList;
                                            break;
                                        case "EMAIL_SUBJECT":
                                            searchPushData.FileName = currentList;
                                            break;
                                    }
                                }
                            }
                        }
                        //Galaxy security clients as "ClientName"
                        if (searchReq.advSearchGrp.galaxyFilter != null
                            && searchReq.advSearchGrp.galaxyFilter.Any())
                        {
                            // Collects non-empty client names from every galaxy filter. The query
                            // is lazy, so it is evaluated once by Any and again by ToList.
                            var lstClientName = searchReq.advSearchGrp.galaxyFilter
                                                        .Where(item => item.clients != null
                                                                        && item.clients.Any())
                                                        .SelectMany(item => item.clients)
                                                        .Where(client => !string.IsNullOrEmpty(client.clientName))
                                                        .Select(item => item.clientName);
                            if (lstClientName != null && lstClientName.Any())
                            {
                                // ClientName is set only when at least one non-empty client name
                                // exists.
                                searchPushData.ClientName = lstClientName.ToList();
                            }
                        }
                    }
                    #endregion

                    //Populate EngineType as "The name of the engine on which search query was executed"
                    if (searchReq.listOfCIServer != null && searchReq.listOfCIServer.Any())
                    {
                        // Engine names are de-duplicated. EngineName is still assigned, as an
                        // empty list, when no server has an engine name.
                        var lstEngineNames = searchReq.listOfCIServer
                                                .Where(ci => !string.IsNullOrEmpty(ci.engineName))
                                                .Select(ci => ci.engineName);
                        if (lstEngineNames != null)
                            searchPushData.EngineName = lstEngineNames.Distinct().ToList();
                    }
                    //---------end of setting engine type


                    //-------- to clean up the password in the request before posting and back again.
                    string userInfoPassword = string.Empty;
                    string dominoUserInfoPassword = string.Empty;
                    string userInfoDomainServicePassword = string.Empty;
                    string dominoUserInfoDomainServicePassword = string.Empty;


                    // Passwords are blanked on a private copy of the request before it is encoded,
                    // so they never reach the saved XML. The originals are kept in locals so they
                    // can be put back afterwards.
                    var originalSearchReq = searchReq;
                    // The clone is taken after every filter field above has been read from the
                    // original request, so those values are unaffected by the blanking.
                    searchReq = CloneForEncoding(searchReq);
                    // Each of the four secrets is saved and cleared only when it is non-empty; an
                    // empty one is left as it is and not restored later.
                    if (searchReq.userInformation != null)
                    {
                        if (!string.IsNullOrEmpty(searchReq.userInformation.password))
                        {
                            userInfoPassword = searchReq.userInformation.password;
                            searchReq.userInformation.password = String.Empty;
                        }

                        if (searchReq.userInformation.domain != null && !string.IsNullOrEmpty(searchReq.userInformation.domain.servicePassword))
                        {
                            userInfoDomainServicePassword = searchReq.userInformation.domain.servicePassword;
                            searchReq.userInformation.domain.servicePassword = String.Empty;
                        }

                    }

                    if (searchReq.dominoUserInformation != null)
                    {
                        if (!string.IsNullOrEmpty(searchReq.dominoUserInformation.password))
                        {
                            dominoUserInfoPassword = searchReq.dominoUserInformation.password;
                            searchReq.dominoUserInformation.password = string.Empty;
                        }

                        if (searchReq.dominoUserInformation.domain != null && !string.IsNullOrEmpty(searchReq.dominoUserInformation.domain.servicePassword))
                        {
                            dominoUserInfoDomainServicePassword = searchReq.dominoUserInformation.domain.servicePassword;
                            searchReq.dominoUserInformation.domain.servicePassword = string.Empty;
                        }
                    }






                    try
                    {
                        // The encoded XML holds the blanked clone. IsSearchReq is set here even
                        // when no processing info was found.
                        searchPushData.SearchRequest = XMLHelper.encode(searchReq);
                        searchPushData.IsSearchReq = true;

                    }
                    finally
                    {
                        // whether the end result is true or an exception is thrown, the searchReq object must be set back to its original state.

                        if (searchReq.userInformation != null)
                        {
                            //Assigning it back to keep the code secure, in case the execution continue to use the same searchReq in the same thread.
                            if (!string.IsNullOrEmpty(userInfoPassword))
                            {
                                searchReq.userInformation.password = userInfoPassword;
                            }

                            if (!string.IsNullOrEmpty(userInfoDomainServicePassword) && searchReq.userInformation.domain != null)
                            {
                                searchReq.userInformation.domain.servicePassword = userInfoDomainServicePassword;
                            }
                        }

                        if (searchReq.dominoUserInformation != null)
                        {
                            if (!string.IsNullOrEmpty(dominoUserInfoPassword))
                            {
                                searchReq.dominoUserInformation.password = dominoUserInfoPassword;
                            }

                            if (!string.IsNullOrEmpty(dominoUserInfoDomainServicePassword) && searchReq.dominoUserInformation.domain != null)
                            {
                                searchReq.dominoUserInformation.domain.servicePassword = dominoUserInfoDomainServicePassword;
                            }
                        }
                    }
                    // Points searchReq back at the caller's request, whose listOfCIServer drives
                    // the posting step below.
                    searchReq = originalSearchReq;
                    //--------- End of clean up & restore of passwords
                }


                /* push to compliance report */
                if (searchReq.listOfCIServerFieldSpecified && searchReq.listOfCIServer.Count > 0)
                {
                    // Posts to at most one server: the first LogicalIndex server whose URL
                    // contains "/solr" after position 0. Nothing is posted when
                    // listOfCIServerFieldSpecified is false or the list is empty.
                    List<DM2ContentIndexingMsg.CIServer> ciServerList = searchReq.listOfCIServer;
                    for (int i = 0; i < ciServerList.Count; i++)
                    {
                        string cIServerURL = ciServerList[i].cIServerURL;
                        // IndexOf returns -1 when "/solr" is absent and 0 when the URL starts with
                        // it; both cases fail the startIndex > 0 test.
                        int startIndex = cIServerURL.IndexOf("/solr");
                        if (startIndex > 0 && ciServerList[i].serverType == AppMsg.CloudServerType.LogicalIndex)
                        {
                            string targetUrl = string.Format("{0}/solr/{1}/{2}", cIServerURL.Substring(0, startIndex), DM2ContentIndexingMsg.SEDSType.ReportsCollection.ToString(),
                               "update");
                            ComplianceReport.Instance.PostDataToUrl(searchPushData, targetUrl);
                            break;
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                // Logged under the method name. No report is posted for this search, and nothing
                // reaches the caller of Add.
                DM2WebLib.Utils.LogUtil.getLogger().logException(strMethodName, exc);
            }
        }
    }
}
