/*
 * Handles web analytics site registrations, view-only users, and the lookup of the analytics
 * engine that serves a site. Most instance methods follow one pattern: check the input, call a new
 * dmWebAnalytics, and turn the first row of the returned DataTable into an Error or into a
 * WARegisterSiteData / WARegisteredSitesResp that carries one. Failures do not throw; they come
 * back as error codes in that object. getMAUrlAndClientName puts a cache in front of the database
 * lookup from site GUID to cloud and then to engine URL and client name. The static DoPost and
 * DoGet helpers wrap HTTP calls to that engine in the same Error convention.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Data;

using com.pelvevel.biz.dataService;
using com.pelvevel.biz.solrDataService;

using DM2WebDB;
using DM2WebLib;
using DM2ContentIndexing;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using IndexingAndQueryMsg;

using AppMsg;
using GenericResp = AppMsg.GenericResp;
using NameValueMap = DM2ContentIndexingDataContract.NameValueMap;
using ICSharpCode.SharpZipLib.Zip;
using com.pelvevel.biz.legacy;
using pelvevel.utils;
using DM2WebLib.Utils;
using DM2WebDB.Cacheable;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.common;
using com.pelvevel.biz.Cacheable;
using com.pelvevel.biz.webanalyticsagent.utils;
using Error = DM2ContentIndexingDataContract.Error;

namespace com.pelvevel.biz.webanalytics
{
    /// <summary>
    /// Holds no fields, so each call builds its own dmWebAnalytics or dmFastServer handle and
    /// instances share no state between calls.
    /// </summary>
    public class WebAnalytics
    {
        /// <summary>
        /// The SITEGUID through PERMISSIONFLAG and CLIENTNAME strings are the column names getSites
        /// reads from each row by name. CLIENTNAME is also the name that DoPost and DoGet put in
        /// customMap when a call fails.
        /// </summary>
        internal const string CLIENTNAME = "ClientName";
        internal const string ENGINEURL = "EngineUrl";
        internal const string SITEGUID = "SiteGUID";
        internal const string SITENAME = "SiteName";
        internal const string CREATETIME = "CreateTime";
        internal const string MODIFYTIME = "ModifyTime";
        internal const string SITEDATA = "SiteData";
        internal const string PERMISSIONFLAG = "PermissionFlag";

        /// <summary>
        /// The values are set explicitly, so the numbers 1 and 2 stay the same even if the members
        /// are reordered.
        /// </summary>
        public enum serviceType
        {
            CV_ENGINE_ANALYTICS = 1,
            CV_ENGINE_EXTRACTOR = 2
        };

        /// <summary>
        /// Registers a site and returns the status the database sends back. It returns 12008 when
        /// validation or XML encoding fails and 12007 when the query yields no row. On success,
        /// errorCode and errLogMessage come from the first two columns of the first result row.
        /// </summary>
        public Error addSite(WARegisterSiteData siteData)
        {
            string strFunctionName = "WebAnalytics:addSite";
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            Error errorObject = new Error();
            string siteDataXML = string.Empty;
            // userID, siteName, siteGUID and siteData are all required, and a whitespace-only
            // string counts as missing. A null siteData is caught here, before any member is read.
            if(siteData != null && (siteData.userID != 0) && !string.IsNullOrWhiteSpace(siteData.siteName) &&
                !string.IsNullOrWhiteSpace(siteData.siteGUID) && !string.IsNullOrWhiteSpace(siteData.siteData))
            {
                // The whole request object is serialised to XML and sent alongside the separate
                // fields. The assignment inside the condition keeps the encoded text for the call
                // below.
                if (!string.IsNullOrWhiteSpace(siteDataXML = XMLHelper.encode(siteData)))
                {
                    // The cloud id comes from getTopCloudId, which returns 0 when the user has no
                    // "Web Analytics" engine, so the site is still stored in that case, with cloud
                    // id 0.
                    DataTable dt = serverHandle.addSite(siteData.userID, siteData.siteName, siteData.siteGUID, siteData.siteData, WebAnalytics.getTopCloudId(siteData.userID), siteData.creationTime, siteData.modifiedTime, siteDataXML, siteData.email);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        // Column 0 must convert to an int. Convert.ToInt32 throws on text that is
                        // not a number, and that exception is not caught here.
                        errorObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                        errorObject.errLogMessage = dt.Rows[0][1].ToString();
                    }
                    else
                    {
                        errorObject.errorCode = 12007;
                        errorObject.errLogMessage = "Query returns null. Some error occurred.";
                        GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to add site for the request [{0}]", new object[] { siteData });
                    }
                }
                else
                {
                    errorObject.errorCode = 12008;
                    errorObject.errLogMessage = "Something wrong with Input Data";
                    GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Invalid input.. Ignore processing for the request [{0}]", new object[] { siteData });
                }
            }
            else
            {
                errorObject.errorCode = 12008;
                errorObject.errLogMessage = "Something wrong with Input Data";
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Invalid input.. Ignore processing for the request [{0}]", new object[] { siteData });
            }

            return errorObject;
        }

        /// <summary>
        /// Uses the same checks and code mapping as addSite. It sends only the name, GUID, site
        /// data, modified time and XML, so the creation time, email and cloud id stored at
        /// registration are not passed again. All three failure branches write the same log
        /// message.
        /// </summary>
        public Error updateSite(WARegisterSiteData siteData)
        {
            string strFunctionName = "WebAnalytics:updateSite";
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            Error errorObject = new Error();
            string siteDataXML = string.Empty;
            if (siteData != null && (siteData.userID != 0) && !string.IsNullOrWhiteSpace(siteData.siteName) &&
                !string.IsNullOrWhiteSpace(siteData.siteGUID) && !string.IsNullOrWhiteSpace(siteData.siteData))
            {
                if (!string.IsNullOrWhiteSpace(siteDataXML = XMLHelper.encode(siteData)))
                {
                    // The modified time is taken from the request as given; this method does not
                    // set it.
                    DataTable dt = serverHandle.updateSite(siteData.userID, siteData.siteName, siteData.siteGUID, siteData.siteData, siteData.modifiedTime, siteDataXML);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        errorObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                        errorObject.errLogMessage = dt.Rows[0][1].ToString();
                    }
                    else
                    {
                        errorObject.errorCode = 12007;
                        errorObject.errLogMessage = "Query returns null. Some error occurred.";
                        GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to update sitedata for the request [{0}]", new object[] { siteData });
                    }
                }
                else
                {
                    errorObject.errorCode = 12008;
                    errorObject.errLogMessage = "Something wrong with Input Data";
                    GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to update sitedata for the request [{0}]", new object[] { siteData });
                }
            }
            else
            {
                errorObject.errorCode = 12008;
                errorObject.errLogMessage = "Something wrong with Input Data";
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to update sitedata for the request [{0}]", new object[] { siteData });
            }

            return errorObject;
        }

        /// <summary>
        /// Only userID and siteGUID are checked, since those two values are all the delete call
        /// receives.
        /// </summary>
        public Error deleteSite(WARegisterSiteData siteData)
        {
            string strFunctionName = "WebAnalytics:deleteSite";
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            Error errorObject = new Error();
            if (siteData != null && (siteData.userID != 0) && !string.IsNullOrWhiteSpace(siteData.siteGUID))
            {
                DataTable dt = serverHandle.deleteSite(siteData.userID, siteData.siteGUID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    errorObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                    errorObject.errLogMessage = dt.Rows[0][1].ToString();
                }
                else
                {
                    errorObject.errorCode = 12007;
                    errorObject.errLogMessage = "Query returns null. Some error occurred.";
                    GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to delete sitedata for the request [{0}]", new object[] { siteData });
                }
            }
            else
            {
                errorObject.errorCode = 12008;
                errorObject.errLogMessage = "Something wrong with Input Data";
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to delete sitedata for the request [{0}]", new object[] { siteData });
            }
            return errorObject;
        }

        /// <summary>
        /// Returns the domains registered for a site, one per result row, and never returns null.
        /// On failure, errorObject carries 12008 for a blank GUID or 12007 for a null or empty
        /// result, and listOfDomains stays unset.
        /// </summary>
        public WARegisterSiteData getDomains(string siteGUID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisterSiteData data = null;

            if (!string.IsNullOrWhiteSpace(siteGUID))
            {
                DataTable dt = serverHandle.getDomains(siteGUID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    data = new WARegisterSiteData();
                    data.listOfDomains = new List<string>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only column 0 of each row is read. A DBNull value becomes an empty
                        // string through ToString and is still added.
                        data.listOfDomains.Add(dt.Rows[i][0].ToString());
                    }
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "List of domains found";
                }
                else
                {
                    data = new WARegisterSiteData();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisterSiteData();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }

            return data;
        }

        /// <summary>
        /// Reports only whether at least one engine of the given type exists for the user. The
        /// servers themselves are dropped, so callers get errorCode 0 or 12009 and the type name in
        /// the message.
        /// </summary>
        public static Error getAnalyticsEngineByType(string type, int userId)
        {
            List<DM2ContentIndexingMsg.CIServer> servers = CIServerImpl.getAnalyticsEngineByType(type, userId);

            Error errObj = new Error();

            // A null list and an empty list are treated the same way, as not configured.
            if (servers != null && servers.Count > 0)
            {
                errObj.errorCode = 0;
                errObj.errLogMessage = "Analytics engine configured with type " + type;

                return errObj;
            }
            else
            {
                errObj.errorCode = 12009;
                errObj.errLogMessage = "Analytics engine not configured with type " + type;

                return errObj;
            }
        }

        //Sends the cloud url for the given sitegui .
        public string getMAUrlAndClientName(string siteGUID, ref string refClientName, ref string suffix)
        {
            // Resolves a site GUID to the engine URL it should talk to, and passes back the client
            // name and context path through the ref parameters. Both ref parameters are
            // overwritten on every call; they become empty strings when nothing could be resolved.
            // The URL return value is also empty in that case, so callers should check it before
            // use.
            string strFunctionName = "WebAnalytics:getMAUrlAndClientName";
            string url = string.Empty;
            string clientName = string.Empty;
            string contextSuffix = string.Empty;

            // The cache is read before siteGUID is checked for blank, so a cached entry is
            // returned even when the database path below would reject the input.
            object siteGuidToClientCache = CacheImpl.Get(siteGUID, CacheImpl.CacheEntity.WA_SITEGUID_TO_CLIENT_MAP);
            if(siteGuidToClientCache != null)
            {
                // The cache entry is the CIServer object stored further down, which reuses three
                // fields (URL, client name, context) to carry the values for the site.
                DM2ContentIndexingDataContract.CIServer server = (DM2ContentIndexingDataContract.CIServer)siteGuidToClientCache;
                url = server.cIServerURL;
                clientName = server.clientName;
                contextSuffix = server.context;
                LogUtil.getLogger().DebugLvl(strFunctionName, 5, "Site GUID {0} , URL {1}, ClientName {2} already in cache", siteGUID, url, clientName);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(strFunctionName, 5, "Site GUID {0} not cached, retrieving from DB", siteGUID);
                dmWebAnalytics analytics = new dmWebAnalytics();
                // A blank GUID skips the database, so every out value stays empty.
                if (!string.IsNullOrWhiteSpace(siteGUID))
                {
                    int cloudId = analytics.GetCloudIdForSite(siteGUID);
                    // A cloud id of 0 or less is treated as unknown. The method then returns empty
                    // values without logging or caching anything.
                    if (cloudId > 0)
                    {
                        List<DM2ContentIndexingMsg.CIServer> targetServers = global::com.pelvevel.biz.common.AnalyticsEngineImpl.GetServers(cloudId);
                        if (targetServers != null && targetServers.Count > 0)
                        {
                            // Only the first server in the list is used, even when the cloud has
                            // several.
                            clientName = targetServers[0].clientName;
                            url = targetServers[0].cIServerURL;
                            // The context path comes from isNewSolr, which returns the same fixed
                            // path whatever URL it is given.
                            contextSuffix = isNewSolr(targetServers[0].cIServerURL);

                            //Now store it in cache
                            DM2ContentIndexingDataContract.CIServer cachingObject = new DM2ContentIndexingDataContract.CIServer();
                            cachingObject.clientName = clientName;
                            cachingObject.cIServerURL = url;
                            cachingObject.context = contextSuffix;

                            // Entries are cached only on success, with an expiry argument of 2 *
                            // 3600 = 7200. A failed lookup is not cached, so the next call for
                            // that GUID goes back to the database.
                            CacheImpl.AddWithExpiry(siteGUID, cachingObject, CacheImpl.CacheEntity.WA_SITEGUID_TO_CLIENT_MAP, 2 * 3600, 0);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(strFunctionName, 2, "Couldnt fetch cloud information for input siteGuid [{0}] and cloud id [{1}]",
                                siteGUID, cloudId);
                        }
                    }
                }
            }

            // Assigned at the end on every path, hit or miss, so callers never see values left
            // over from earlier calls.
            suffix = contextSuffix;
            refClientName = clientName;

            return url;
        }

        /// <summary>
        /// Adds a view-only user to a site from the encoded request. The userID parameter is passed
        /// to the database as is and is not validated here. errorObject starts out null, but every
        /// branch assigns it, so a non-null Error is always returned.
        /// </summary>
        public Error addViewOnlyUser(WARegisterSiteData data, int userID)
        {
            string strFunctionName = "WebAnalytics:addViewOnlyUser";
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            Error errorObject = null;
            string userDataXML = string.Empty;

            if (data != null)
            {
                // The && order means XML encoding runs before siteGUID is checked. A blank GUID
                // therefore still pays for encoding, then falls into the 12008 branch.
                if (!string.IsNullOrWhiteSpace(userDataXML = XMLHelper.encode(data)) && !string.IsNullOrWhiteSpace(data.siteGUID))
                {
                    DataTable dt = serverHandle.addViewOnlyUser(data.siteGUID, userDataXML, userID);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        errorObject = new Error();
                        errorObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                        errorObject.errLogMessage = dt.Rows[0][1].ToString();
                    }
                    else
                    {
                        errorObject = new Error();
                        errorObject.errorCode = 12007;
                        errorObject.errLogMessage = "Query returns null. Some error occurred.";
                        GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to add view for the request [{0}]", new object[] { data });
                    }
                }
                else
                {
                    errorObject = new Error();
                    errorObject.errorCode = 12008;
                    errorObject.errLogMessage = "Something wrong with Input Data";
                    GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to add view for the request [{0}]", new object[] { data });
                }
            }
            else
            {
                errorObject = new Error();
                errorObject.errorCode = 12008;
                errorObject.errLogMessage = "Something wrong with Input Data";
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to add view for the request [{0}]", new object[] { data });
            }

            return errorObject;
        }

        /// <summary>
        /// Removes a site view for the user identified by email. It follows the same code mapping
        /// as addViewOnlyUser: 12008 for a missing email or GUID, 12007 for no result row.
        /// </summary>
        public Error deleteView(WARegisterSiteData siteData, int userID)
        {
            string strFunctionName = "WebAnalytics:deleteView";
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            Error errorObject = new Error();
            // Email and siteGUID are both required. userID is not checked and goes straight to
            // deleteView.
            if (siteData != null && !string.IsNullOrWhiteSpace(siteData.email) && !string.IsNullOrWhiteSpace(siteData.siteGUID))
            {
                DataTable dt = serverHandle.deleteView(siteData.email, siteData.siteGUID, userID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    errorObject = new Error();
                    errorObject.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                    errorObject.errLogMessage = dt.Rows[0][1].ToString();
                }
                else
                {
                    errorObject = new Error();
                    errorObject.errorCode = 12007;
                    errorObject.errLogMessage = "Query returns null. Some error occurred.";
                    GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to delete view for the request [{0}]", new object[] { siteData });
                }
            }
            else
            {
                errorObject = new Error();
                errorObject.errorCode = 12008;
                errorObject.errLogMessage = "Something wrong with Input Data";
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to delete view for the request [{0}]", new object[] { siteData });
            }
            return errorObject;
        }

        /// <summary>
        /// Shaped like getDomains, but the GUID is used to look up view-only users. Each user value
        /// is put into listOfDomains, so callers must read users from that field.
        /// </summary>
        public WARegisterSiteData getViewOnlyUser(string GUID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisterSiteData data = null;

            if (!string.IsNullOrWhiteSpace(GUID))
            {
                DataTable dt = serverHandle.getViewOnlyUser(GUID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    data = new WARegisterSiteData();
                    data.listOfDomains = new List<string>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row adds the text of its first column to the list; rows are not
                        // de-duplicated.
                        data.listOfDomains.Add(dt.Rows[i][0].ToString());
                    }
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "List of users found";
                }
                else
                {
                    data = new WARegisterSiteData();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisterSiteData();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }

            return data;
        }

        /// <summary>
        /// Lists the sites visible to a user. Either a non-blank email or a nonzero userID is
        /// enough to run the query, and both are passed through.
        /// </summary>
        public WARegisteredSitesResp getSites(string email, int userID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisteredSitesResp data = null;
            // Example: email "" with userID 42 passes, and so does email "a@b" with userID 0. Only
            // a blank email together with userID 0 gets 12008.
            if (!string.IsNullOrWhiteSpace(email) || userID != 0)
            {
                DataTable dt = serverHandle.getSites(email, userID);
                // Unlike the other lookups, this checks only for null and not for a row count. An
                // empty table therefore returns errorCode 0 with an empty listOfSites, not 12007.
                if (dt != null)
                {
                    data = new WARegisteredSitesResp();
                    data.listOfSites = new List<WARegisterSiteData>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        WARegisterSiteData temp = new WARegisterSiteData();
                        temp.siteGUID = dt.Rows[i][SITEGUID].ToString();
                        temp.siteName = dt.Rows[i][SITENAME].ToString();
                        temp.creationTime = Convert.ToInt64(dt.Rows[i][CREATETIME]);
                        temp.modifiedTime = Convert.ToInt64(dt.Rows[i][MODIFYTIME]);
                        temp.siteData = dt.Rows[i][SITEDATA].ToString();
                        // Each PERMISSIONFLAG value is parsed from its string form, so it must
                        // hold integer text. An empty or DBNull value would make Convert.ToInt32
                        // throw here, and the exception is not caught.
                        temp.userPermission = Convert.ToInt32(dt.Rows[i][PERMISSIONFLAG].ToString());
                        temp.clientName = dt.Rows[i][CLIENTNAME].ToString();
                        data.listOfSites.Add(temp);
                    }
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "List of sites found";
                }
                else
                {
                    data = new WARegisteredSitesResp();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisteredSitesResp();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }

            return data;
        }

        /// <summary>
        /// Returns the text of column 0 of the first matching row in siteData, with code 0. It
        /// returns 12007 when there is no row and 12008 when the input check fails.
        /// </summary>
        public WARegisterSiteData getSiteTitle(string siteGUID, string email, int userID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisterSiteData data = null;

            // An email on its own is enough, and siteGUID may then be blank. Without an email,
            // both a nonzero userID and a non-blank siteGUID are required. Example: userID 5 with
            // a blank GUID and blank email is rejected.
            if (!string.IsNullOrWhiteSpace(email) || (userID != 0 && !string.IsNullOrWhiteSpace(siteGUID)))
            {
                DataTable dt = serverHandle.getSiteTitle(siteGUID, email, userID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    data = new WARegisterSiteData();
                    data.siteData = dt.Rows[0][0].ToString();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "Site data found";
                }
                else
                {
                    data = new WARegisterSiteData();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisterSiteData();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }

            return data;
        }

        /// <summary>
        /// Looks up the stored site data by GUID only, with no user filter, and returns column 0 of
        /// the first row.
        /// </summary>
        public WARegisterSiteData getSiteData(string siteGUID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisterSiteData data = null;
            if (!string.IsNullOrWhiteSpace(siteGUID))
            {
                DataTable dt = serverHandle.getSiteData(siteGUID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    data = new WARegisterSiteData();
                    data.siteData = dt.Rows[0][0].ToString();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "Site data found";
                }
                else
                {
                    data = new WARegisterSiteData();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisterSiteData();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }
            return data;
        }

        /// <summary>
        /// Lists media agents for a nonzero userID. Each agent is returned as a WARegisterSiteData
        /// whose siteData holds column 1 and whose userPermission holds column 0 parsed as an int.
        /// </summary>
        public WARegisteredSitesResp getMediaAgents(int userID)
        {
            dmWebAnalytics serverHandle = new dmWebAnalytics();
            WARegisteredSitesResp data = null;
            if (userID != 0)
            {
                DataTable dt = serverHandle.getMediaAgents(userID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    data = new WARegisteredSitesResp();
                    data.listOfSites = new List<WARegisterSiteData>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        WARegisterSiteData temp = new WARegisterSiteData();
                        // The column order here, 1 for text and 0 for the number, is the opposite
                        // of the other readers and must match the query's result layout.
                        temp.siteData = dt.Rows[i][1].ToString();
                        temp.userPermission = Convert.ToInt32(dt.Rows[i][0].ToString());
                        data.listOfSites.Add(temp);
                    }
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 0;
                    data.errorObject.errLogMessage = "List of MA found";
                }
                else
                {
                    data = new WARegisteredSitesResp();
                    data.errorObject = new Error();
                    data.errorObject.errorCode = 12007;
                    data.errorObject.errLogMessage = "Query returns null. Some error occurred.";
                }
            }
            else
            {
                data = new WARegisteredSitesResp();
                data.errorObject = new Error();
                data.errorObject.errorCode = 12008;
                data.errorObject.errLogMessage = "Something wrong with Input Data";
            }

            return data;
        }

        /// <summary>
        /// Returns the cloud id from column 3 of the first "Web Analytics" engine row for the user,
        /// or 0 when there is none. addSite stores this value as the site's cloud.
        /// </summary>
        public static int getTopCloudId(int userId)
        {
            GetCIServerResp res = new GetCIServerResp();
            List<DM2ContentIndexingDataContract.CIServer> servers = new List<DM2ContentIndexingDataContract.CIServer>();
            dmFastServer handle = new dmFastServer();
            DataTable serverData = handle.GetAnalyticsEngineByType("Web Analytics", userId);
            // Only the first row counts, so which cloud wins depends on the row order the query
            // returns.
            if (serverData != null && serverData.Rows != null && serverData.Rows.Count > 0)
                return Convert.ToInt32(serverData.Rows[0][3]);

            return 0;
        }

        /// <summary>
        /// Posts data to uri and wraps the outcome in an Error. Code 0 carries the response body in
        /// errLogMessage. Code 10571 carries the exception text and a customMap naming the client.
        /// </summary>
        public static Error DoPost(string uri, string data, string contentType, ref string exceptionMsg)
        {
            Error err = new Error();
            
            // On entry, exceptionMsg holds the client name. It is copied here because
            // HttpUtil.Post may overwrite the same ref argument with an error text.
            string clientName = exceptionMsg;

            string response = HttpUtil.Post(uri, data, contentType, ref exceptionMsg);

            // An empty body is treated as failure even if the request itself went through, so an
            // endpoint that answers with nothing yields 10571.
            if (string.IsNullOrEmpty(response)) // if response from URI is empty or null
            {
                err.errorCode = 10571;
                err.errLogMessage = exceptionMsg;
                err.customMap = new NameValueMap();
                err.customMap.name = CLIENTNAME;
                err.customMap.value = clientName;
            }
            else
            {
                // On success the response body travels in errLogMessage, so callers must read the
                // payload from that field.
                err.errorCode = 0;
                err.errLogMessage = response;
            }

            return err;
        }

        /// <summary>
        /// Checks that engineUrl responds before sending a GET to uri, which can be a different
        /// address on that engine. It returns 0 with the body, 1013 when the GET gives back
        /// nothing, or 10571 when the engine does not answer the check.
        /// </summary>
        public static Error DoGet(string engineUrl, string uri, ref string exceptionMsg)
        {
            Error err = new Error();

            // As in DoPost, the incoming exceptionMsg is the client name, saved before
            // HttpUtil.Get can replace it.
            string clientName = exceptionMsg;
            
            // When this check fails, no request is made and exceptionMsg is returned unchanged,
            // still holding the client name.
            if (global::com.pelvevel.biz.sea.SEACommonUtils.SeaPingCheck(engineUrl))
            {
                string response = HttpUtil.Get(uri, ref exceptionMsg);
                if (string.IsNullOrEmpty(response)) // if response from URI is empty or null
                {
                    err.errorCode = 1013;
                    err.errLogMessage = exceptionMsg;
                    err.customMap = new NameValueMap();
                    err.customMap.name = CLIENTNAME;
                    err.customMap.value = clientName;
                }
                else
                {
                    err.errorCode = 0;
                    err.errLogMessage = response;
                }
            }
            else
            {
                // Shares code 10571 with an empty POST response, so callers can only tell the two
                // cases apart by the message.
                err.errorCode = 10571;
                err.errLogMessage = "The target server is down.";
                err.customMap = new NameValueMap();
                err.customMap.name = CLIENTNAME;
                err.customMap.value = clientName;
            }
            
            return err;
        }

        /// <summary>
        /// Creates an analytics cloud for the caller when the user holds capability 1, filling in
        /// defaults for memory, client and index path. A user without the capability, or a
        /// successful create, gets back the freshly built Error with no field set by this method. A
        /// non-null failure response, or any exception inside the try block, fills in the error
        /// fields.
        /// </summary>
        public Error configureAnalyticsRole(int clientID, string indexPath, int roleType, string userGUID, string userName, int memory)
        {
            string strFunctionName = "configureAnalyticsRole";
            // This runs before the try block, so an exception from the user lookup reaches the
            // caller instead of being turned into 11602.
            int userId = dmSecurity.getUserIdFromUserName(userName);
            Error errorObject = new Error();

            try
            {
                int capabilityId = 1;
                bool flag = false;

                // The capability set is loaded for the GUID and user name passed in, and then
                // checked for capabilityId.
                if (global::com.pelvevel.biz.common.utils.hasCapability(global::com.pelvevel.biz.common.utils.GetUserCapability(userGUID, userName, "", false), capabilityId))
                {
                    flag = true;
                }

                if (flag)
                {
                    // create cloud 
                    if (memory == 0) // default will be 4GB
                        memory = 4 * 1024;

                    // The client must be resolved before the index path, because the default path
                    // below is looked up for this clientID. A 0 passed in would otherwise reach
                    // GetDefaultAnalyticsIndexPath.
                    if (clientID == 0)
                    {
                        clientID = WebUtilities.getDestinationClientID(false);
                    }

                    // A null or empty indexPath is replaced, but a whitespace-only path is passed
                    // through unchanged.
                    if (string.IsNullOrEmpty(indexPath)) // user may not want to change default path
                    {
                        dmFastServer impl = new dmFastServer();
                        indexPath = impl.GetDefaultAnalyticsIndexPath(clientID, "");
                    }

                    // A memory argument of 0 has become 4096 by this point. The 20000 argument is
                    // passed as is.
                    GenericResp resp = global::com.pelvevel.biz.cloud.CloudUtils.CreateLegacyCloud(userId, userGUID, clientID, roleType, indexPath, memory, 20000);

                    // A null response is not treated as a failure, so the method then returns as
                    // if it succeeded.
                    if (resp != null && resp.errorCode != 0)
                    {
                        errorObject.errorCode = resp.errorCode;
                        errorObject.errLogMessage = resp.errorMessage;
                        GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to create analytics cloud. Error: [{0} : {1}]", resp.errorCode, resp.errorMessage);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception inside the try block, including one from the capability check or
                // the cloud creation, is logged and mapped to 11602 with a fixed message, so the
                // original exception text reaches only the log.
                GlobalInitializer.getLogger().DebugLvl(strFunctionName, 1, "Failed to create role and start analytics service. Exception: [{0}]", e);
                errorObject.errorCode = 11602;
                errorObject.errLogMessage = "Failed to create role and start analytics service.";
            }

            return errorObject;
        }


        /// <summary>
        /// Ignores uri and always returns the same context path. getMAUrlAndClientName caches this
        /// value as the site's context suffix.
        /// </summary>
        public static string isNewSolr(string uri)
        {
            return "/solr/rest/webanalytics/";
        }
    }
}
