/*
 * Reads user preferences from the dmUserPref store, caches single lookups per user, pages
 * multi-user preference listings and login sessions, and decides an end-user security preference
 * from the user, the cloud setup or a stored default. View names given as SiteMode strings become
 * view ids through three lazily filled static properties shared by every instance. getPreference
 * caches each answer under a key built from view, user, preference name and the default flag, and
 * records the user GUID in a shared list in the cache. The message-type getUserPreferences
 * overloads convert to data-contract requests, run the paged data-contract worker and convert
 * back. getEndUserSecurityPreference chains getPreference with the per-cloud decision.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DM2WebLib;
using DM2Cache = DM2WebLib.DM2Cache;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using pelvevel.utils;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.applib.search.utils;
using System.Collections.Concurrent;
using com.pelvevel.biz.security;
using System.Linq;
using DM2WebDB;
using System.Configuration;
using com.pelvevel.biz.common.helper;
using com.pelvevel.biz.search;

public class UserPreferences
{
    /// <summary>
    /// View name used for end-user security lookups; it equals the EndUser string that
    /// getPreference maps to EndUserViewId.
    /// </summary>
    protected readonly string endUserViewName = DM2ContentIndexingMsg.SiteMode.EndUser.ToString();
    /// <summary>
    /// Preference name under which the end-user security setting is stored, and part of the
    /// per-cloud cache key.
    /// </summary>
    protected readonly string endUserBasedSecurity = DM2WebDB.EDMUserPreference.EnduserBaseOnBasedSecurity.ToString();
    /// <summary>
    /// Stored in place of an empty result so that a cached "no value" is a non-null entry;
    /// IsInvalidPreference treats it the same as empty.
    /// </summary>
    protected readonly string defaultNULLValue = "NULL";
	
    /// <summary>
    /// Maps request sort-field names to dmUserPref column names; filled once by the static
    /// constructor and only read afterwards by both paged methods.
    /// </summary>
    private static Dictionary<string, string> prefs = new Dictionary<string, string>();
    private static string endUserViewId = string.Empty;
	/// <summary>
	/// Read once per instance; when true the data-contract getUserPreferences logs the full encoded
	/// request and response.
	/// </summary>
	private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= DM2WebLib.DM2Logger.LOG_LEVEL_5;
    /// <summary>
    /// Looks up the end-user view id on first read and keeps it in a static field; an empty result
    /// is not kept, so the lookup repeats on the next read. The setter replaces the id for every
    /// instance.
    /// </summary>
    public static string EndUserViewId {
        get {
            if (string.IsNullOrEmpty(endUserViewId))
            {
                endUserViewId = DM2WebDB.dmAdminPref.getViewId((int)DM2ContentIndexingMsg.SiteMode.EndUser);
            }
            return UserPreferences.endUserViewId;
        }
        set { UserPreferences.endUserViewId = value; }
    }

    private static string complianceViewId = string.Empty;
    /// <summary>
    /// Same lazy pattern as EndUserViewId, for the SearchAdmin site mode.
    /// </summary>
    public static string ComplianceViewId {
        get {
            if (string.IsNullOrEmpty(complianceViewId))
            {
                complianceViewId = DM2WebDB.dmAdminPref.getViewId((int)DM2ContentIndexingMsg.SiteMode.SearchAdmin);
            }
            return UserPreferences.complianceViewId;
        }
        set { UserPreferences.complianceViewId = value; }
    }

    private static string webConsoleViewId = string.Empty;

    /// <summary>
    /// Same lazy pattern, but the id is fetched with the literal 8 rather than a cast SiteMode
    /// value.
    /// </summary>
    public static string WebConsoleViewId
    {
        get
        {
            if (string.IsNullOrEmpty(webConsoleViewId))
            {
                webConsoleViewId = DM2WebDB.dmAdminPref.getViewId(8);
            }
            return UserPreferences.webConsoleViewId;
        }
        set { UserPreferences.webConsoleViewId = value; }
    }
	
	/// <summary>
	/// The two values DecideEnduserSecurityPrefByCloud can return besides null.
	/// </summary>
	public static readonly string MailboxOwnership = "Mailbox ownership";
	public static readonly string BasedOnRecipients = "Based on recipients";

    /// <summary>
    /// Keys are the names a paging request may send as sortField; an unknown key throws
    /// KeyNotFoundException, which both paged methods catch before falling back to UserName.
    /// </summary>
    static UserPreferences()
    {
        prefs.Add("userName", dmUserPref.Columns.UserName.ToString());
        prefs.Add("viewName", dmUserPref.Columns.ViewName.ToString());
        prefs.Add("prefName", dmUserPref.Columns.Name.ToString());
        prefs.Add("prefValue", dmUserPref.Columns.Value.ToString());
        prefs.Add("setting", dmUserPref.Columns.Setting.ToString());
        prefs.Add("lastModifiedTime", dmUserPref.Columns.modifiedTime.ToString());
        prefs.Add("userGUID", dmUserPref.Columns.UserGUID.ToString());
        prefs.Add("ipAddress", dmUserPref.Columns.ipAddress.ToString());
    }

    /// <summary>
    /// Shorthand that lets the store fall back to default values.
    /// </summary>
    public string getPreference(string userGUID, string viewName, string prefName)
    {
        return getPreference(userGUID, viewName, prefName, true);
    }

    /// <summary>
    /// Returns the cached value when present; otherwise resolves the view id, reads the preference
    /// for the user and the user's groups, revalidates the CI indexing set, caches the result and
    /// returns it.
    /// </summary>
    public string getPreference(string userGUID, string viewName, string prefName, bool considerDefault)
    {
        string functionname = "UserPreferences:getPreference";
        string prefValue = string.Empty;
        try
        {
            GlobalInitializer.getLogger().DebugLvl(functionname, DM2WebLib.DM2Logger.LOG_LEVEL_4,
                                                   "Input Parameter => userGuid : [{0}], viewName : [{1}], prefName : [{2}] considerDefault: [{3}]",
                                                   userGUID, viewName, prefName, considerDefault);
            // Example: view EndUser, user abc, preference X and considerDefault true give
            // "EndUser_abc_X_True", so a lookup with considerDefault false is cached as a separate
            // entry.
            string cacheName = viewName + "_" + userGUID + "_" + prefName + "_" + considerDefault;
            // The per-user entity name groups every cached preference of this user together in the
            // cache.
            string customEntity = SearchUtils.GetCustomEntityName(CacheCustomEntity.UserPreferences, userGUID);
            List<string> users = null;
            
            // Any non-null cached entry, including the "NULL" marker, is returned without reading
            // the store.
            Object prefvalue = DM2Cache.CacheImpl.Get(cacheName, customEntity);
            if (prefvalue != null)
            {
                Object checkVal = DM2Cache.CacheImpl.Get(CacheCustomEntity.UserPreferences.ToString(),
                                                         CacheCustomEntity.UserPreferences.ToString());
                prefValue = prefvalue.ToString();
            }
            else
            {
                DM2ContentIndexingMsg.SiteMode siteMode = DM2ContentIndexingMsg.SiteMode.NotSpecified;
                if(string.IsNullOrEmpty(prefValue))
                {
                    string viewId = string.Empty;
                    // An empty or unrecognised viewName leaves viewId empty and siteMode
                    // NotSpecified, and the store is still queried with the empty id.
                    if (!string.IsNullOrEmpty(viewName))
                    {
                        if (DM2ContentIndexingMsg.SiteMode.SearchAdmin.ToString().Equals(viewName))
                        {
                            viewId = ComplianceViewId;
                            siteMode = DM2ContentIndexingMsg.SiteMode.SearchAdmin;
                        }
                        else if (DM2ContentIndexingMsg.SiteMode.EndUser.ToString().Equals(viewName))
                        {
                            viewId = EndUserViewId;
                            siteMode = DM2ContentIndexingMsg.SiteMode.EndUser;
                        }
                        else if (DM2ContentIndexingMsg.SiteMode.WebConsole.ToString().Equals(viewName))
                        {
                            viewId = WebConsoleViewId;
                            siteMode = DM2ContentIndexingMsg.SiteMode.WebConsole;
                        }
                    }
                    string GroupsStr = WebUtilities.GetUserGroups(userGUID);
                    prefValue = new dmUserPref().getUserPreference(userGUID, viewId, prefName, GroupsStr, considerDefault);

                    if (!string.IsNullOrEmpty(prefValue))
                    {
                        // Only the CI indexing set is revalidated against the site mode before
                        // caching; other preferences are cached as read.
                        if (DM2WebDB.EDMUserPreference.CI_IndexingSet.ToString().Equals(prefName))
                        {
                            prefValue = CIServerImpl.ValidateCIValue(prefValue, userGUID, siteMode);
                        }
                    }

                    // With considerDefault false an empty result becomes "NULL", so callers such
                    // as getEndUserSecurityPreference can detect it and the miss itself is cached.
                    if (string.IsNullOrEmpty(prefValue) && !considerDefault)
                    {
                        prefValue = defaultNULLValue;
                    }

                    DM2Cache.CacheImpl.AddToCustomEntity(cacheName, prefValue, customEntity);
                    // The shared UserPreferences entry holds the list of GUIDs that have cached
                    // preferences; a new GUID is appended and the list is stored again, while a
                    // known one leaves the entry untouched.
                    Object entity = DM2Cache.CacheImpl.Get(CacheCustomEntity.UserPreferences.ToString(), CacheCustomEntity.UserPreferences.ToString());
                    if (entity == null)
                    {
                        users = new List<string>();
                    }
                    else
                    {
                        users = (List<string>)entity;
                    }
                    if (!users.Contains(userGUID))
                    {
                        users.Add(userGUID);
                        DM2Cache.CacheImpl.AddToCustomEntity(CacheCustomEntity.UserPreferences.ToString(), users, CacheCustomEntity.UserPreferences.ToString());
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Failures in the cache or the store are logged and swallowed; prefValue keeps
            // whatever it held, so a failure after the store read returns a value that may not
            // have been cached.
            GlobalInitializer.getLogger().logException(functionname, e);
        }
        GlobalInitializer.getLogger().DebugLvl(functionname, DM2WebLib.DM2Logger.LOG_LEVEL_4, "Output : [{0}]", prefValue);
        return prefValue;
    }

    /// <summary>
    /// Site variant: paging is turned off, so every matching row is returned.
    /// </summary>
    public DM2ContentIndexingMsg.GetUserPreferenceResp getUserSitePreferences(DM2ContentIndexingMsg.GetUserPreferenceReq userPrefReq)
    {
        return getUserPreferences(userPrefReq, true);
    }

    /// <summary>
    /// Keeps paging on; with no pagingConfig the worker uses offset 0 and page size 10.
    /// </summary>
    public DM2ContentIndexingMsg.GetUserPreferenceResp getUserPreferences(DM2ContentIndexingMsg.GetUserPreferenceReq userPrefReq)
    {
        return getUserPreferences(userPrefReq, false);
    }

    /// <summary>
    /// Converts the message request to the data-contract form, runs the data-contract worker with
    /// the same paging flag and converts its response back. A failed conversion or an exception is
    /// logged and null is returned rather than an error response.
    /// </summary>
    public DM2ContentIndexingMsg.GetUserPreferenceResp getUserPreferences(DM2ContentIndexingMsg.GetUserPreferenceReq userPrefReq, bool withOutPaging)
    {
        String functionname = "UserPreferences::getUserPreferences(Msg)";
        DM2ContentIndexingMsg.GetUserPreferenceResp resp = null;
        try
        {
            Object inObj = null;
            inObj = com.pelvevel.biz.common.GenericConverter.Convert(userPrefReq, typeof(DM2ContentIndexingMsg.GetUserPreferenceReq),
                                      typeof(DM2ContentIndexingDataContract.GetUserPreferenceReq));
            if (inObj != null && inObj is DM2ContentIndexingDataContract.GetUserPreferenceReq)
            {
                DM2ContentIndexingDataContract.GetUserPreferenceReq dcUserPrefReq = inObj as DM2ContentIndexingDataContract.GetUserPreferenceReq;

                Object outObj = com.pelvevel.biz.common.GenericConverter.Convert(
                                            getUserPreferences(dcUserPrefReq, withOutPaging),
                                            typeof(DM2ContentIndexingDataContract.GetUserPreferenceResp), typeof(DM2ContentIndexingMsg.GetUserPreferenceResp));

                if (outObj != null && outObj is DM2ContentIndexingMsg.GetUserPreferenceResp)
                {
                    resp = outObj as DM2ContentIndexingMsg.GetUserPreferenceResp;
                }
                else
                {
                    GlobalInitializer.getLogger().DebugLvl(functionname, DM2WebLib.DM2Logger.LOG_LEVEL_1, "Output Conversion Failed..");
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(functionname, DM2WebLib.DM2Logger.LOG_LEVEL_1, "Input Conversion Failed..");
            }

        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException(functionname, e);
        }
        return resp;
    }

    /// <summary>
    /// For data-contract callers: a null request yields error 1001 and no list; otherwise paging is
    /// turned off when pagingConfig is missing or its limit is 0, and the worker runs.
    /// </summary>
    public DM2ContentIndexingDataContract.GetUserPreferenceResp getUserPreferences(DM2ContentIndexingDataContract.GetUserPreferenceReq userPrefReq)
    {
        bool withOutPaging = false;
        DM2ContentIndexingDataContract.GetUserPreferenceResp resp = new DM2ContentIndexingDataContract.GetUserPreferenceResp();

        if (VERBOSE)
        {
            GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_5, "Preference Request  : [{0}]",
                                               com.pelvevel.biz.common.utils.EncodeWrapper(userPrefReq));
        }

        if (userPrefReq == null)
        {
            if (resp.err == null)
            {
                resp.err = new DM2ContentIndexingDataContract.Error();
            }
            resp.err.errorCode = 1001;
            resp.err.errLogMessage = "The input object is null/Empty";
        }
        else
        {
            if (userPrefReq.pagingConfig == null || userPrefReq.pagingConfig.limit == 0)
            {
                withOutPaging = true;
            }
            resp = getUserPreferences(userPrefReq, withOutPaging);
        }

        if (VERBOSE)
        {
            GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_5, "Preference response  : [{0}]",
                                               com.pelvevel.biz.common.utils.EncodeWrapper(resp));
        }
        return resp;
    }

    /// <summary>
    /// Builds the query arguments from the request, reads one page, or every row when withOutPaging
    /// is set, and maps each row to a UserPreferenceValue. err is created before anything else, so
    /// callers get a non-null err even on success, with code 1003 set only on exception.
    /// </summary>
    public DM2ContentIndexingDataContract.GetUserPreferenceResp getUserPreferences(DM2ContentIndexingDataContract.GetUserPreferenceReq userPrefReq, bool withOutPaging)
    {
        GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Request received.. ");

        DM2ContentIndexingDataContract.GetUserPreferenceResp resp = new DM2ContentIndexingDataContract.GetUserPreferenceResp();
        resp.err = new DM2ContentIndexingDataContract.Error();
        try
        {
            int offSet = 0;
            int size = 10;
            long count = 0;
            string sortBy = "UserName";
            string userGUIDs = "";
            string prefNames = string.Empty;
            string viewId = string.Empty;

            // offset and limit replace the defaults only when positive, so 0 or negative values
            // keep offset 0 and page size 10.
            if (userPrefReq.pagingConfig != null)
            {
                if (userPrefReq.pagingConfig.offset > 0)
                {
                    offSet = userPrefReq.pagingConfig.offset;
                }
                if (userPrefReq.pagingConfig.limit > 0)
                {
                    size = userPrefReq.pagingConfig.limit;
                }
                try
                {
                    if (!String.IsNullOrEmpty(userPrefReq.pagingConfig.sortField))
                    {
                        // Example: sortField "lastModifiedTime" sorts by the modifiedTime column;
                        // a name missing from prefs throws and the catch below reverts to
                        // UserName.
                        sortBy = prefs[userPrefReq.pagingConfig.sortField].ToString();
                    }
                }
                catch (Exception e)
                {
                    GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_1,
                                                           "Exception [{0}]. Error message ...\n\t{1}",
                                                            e.GetType(), e.Message);
                    GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_3,
                                                           "Exception [{0}] stack trace \n{1}",
                                                            e.GetType(), e.StackTrace);
                    sortBy = "UserName";
                }

                if (userPrefReq.pagingConfig.sortDirection == DM2ContentIndexingDataContract.SortDir.DESC)
                {
                    // Appends the descending keyword to the column, giving for example "UserName
                    // desc" as the sort expression passed to the store.
                    sortBy += "  desc";
                }
            }

            // Each requested user's groups are appended followed by "/", in request order; for
            // users a and b the string is groups(a)/groups(b)/, and a null list leaves it empty.
            string groups = string.Empty;
            if (userPrefReq.userGUIDs != null)
            {
                foreach (string userID in userPrefReq.userGUIDs)
                {
                    groups += WebUtilities.GetUserGroups(userID);
                    groups += "/";
                }
            }

            if (userPrefReq.userGUIDs != null && userPrefReq.userGUIDs.Count > 0)
            {
                // GUIDs and preference names go to the store as ";"-joined strings, or empty
                // strings when none are given.
                userGUIDs = String.Join(";", userPrefReq.userGUIDs.ToArray());
            }

            if (userPrefReq.prefNames != null && userPrefReq.prefNames.Count > 0)
            {
                prefNames = String.Join(";", userPrefReq.prefNames.ToArray());
            }

            // Paging off overrides any pagingConfig values and passes offset 0 and size 0 to the
            // store.
            if (withOutPaging)
            {
                offSet = 0;
                size = 0;
            }

            if (!string.IsNullOrEmpty(userPrefReq.viewName))
            {
                if (DM2ContentIndexingMsg.SiteMode.SearchAdmin.ToString().Equals(userPrefReq.viewName))
                {
                    viewId = ComplianceViewId;
                }
                else if (DM2ContentIndexingMsg.SiteMode.EndUser.ToString().Equals(userPrefReq.viewName))
                {
                    viewId = EndUserViewId;
                }
                else if (DM2ContentIndexingMsg.SiteMode.WebConsole.ToString().Equals(userPrefReq.viewName))
                {
                    viewId = WebConsoleViewId;
                }
            }

            // showDefault is true unless the request marks the field as specified and supplies its
            // own value.
            bool showDefault = userPrefReq.showDefaultFieldSpecified ? userPrefReq.showDefault : true;
            System.Data.DataTable dt = new dmUserPref().getUserPreferences(userGUIDs, viewId, prefNames,
                                                userPrefReq.siteMode.ToString(),
                                                offSet, size, sortBy, groups, ref count, showDefault);

            // count is filled by the store through ref and reported as the total, independent of
            // how many rows this page holds.
            resp.totalRecords = count;
            if (dt.Rows.Count > 0)
            {
                resp.userPrefList = new List<DM2ContentIndexingDataContract.UserPreferenceValue>();
                // GUIDs whose rows carry no user name; keying by GUID keeps each one once, and the
                // int values are not read.
                Dictionary<string, int> unkownUserIds = new Dictionary<string, int>();
                DM2ContentIndexingDataContract.UserPreferenceValue userpref = null;
                foreach (DataRow dr in dt.Rows)
                {
                    userpref = new DM2ContentIndexingDataContract.UserPreferenceValue();
                    userpref.userGUID = dr[DM2WebDB.dmUserPref.Columns.UserGUID.ToString()].ToString();
                    userpref.userName = dr[DM2WebDB.dmUserPref.Columns.UserName.ToString()].ToString();
                    if (String.IsNullOrEmpty(userpref.userName))
                    {
                        unkownUserIds[userpref.userGUID] = 0;
                    }
                    userpref.viewName = dr[DM2WebDB.dmUserPref.Columns.ViewName.ToString()].ToString();
                    userpref.prefName = dr[DM2WebDB.dmUserPref.Columns.Name.ToString()].ToString();

                    // The CI indexing set is validated with the ";"-joined GUIDs of the whole
                    // request, not the GUID of this row.
                    if (DM2WebDB.EDMUserPreference.CI_IndexingSet.ToString().Equals(userpref.prefName))
                    {
                        userpref.prefValue = CIServerImpl.ValidateCIValue(
                                                            dr[DM2WebDB.dmUserPref.Columns.Value.ToString()].ToString(),
                                                            userGUIDs, userPrefReq.siteMode);
                    }
                    else if (DM2WebDB.EDMUserPreference.AdministratorPassword.ToString().Equals(userpref.prefName))
                    {
                        // The stored administrator password is returned only through
                        // StringUtil.GetPasswordRepresentation.
                        userpref.prefValue = StringUtil.GetPasswordRepresentation(Convert.ToString(dr[dmUserPref.Columns.Value.ToString()]));
                    }
                    else
                    {
                        userpref.prefValue = dr[DM2WebDB.dmUserPref.Columns.Value.ToString()].ToString();
                    }

                    DateTime modifiedTime;
                    // Converts to milliseconds since 1970-01-01, since 621355968000000000 ticks is
                    // that date and a millisecond is 10000 ticks; 1970-01-01 00:00:01 gives 1000.
                    // An unparseable time leaves lastModifiedTime unset.
                    if (DateTime.TryParse(dr[DM2WebDB.dmUserPref.Columns.modifiedTime.ToString()].ToString(), out modifiedTime))
                    {
                        userpref.lastModifiedTime = (modifiedTime.Ticks - 621355968000000000L) / 10000L;
                    }

                    userpref.setting = dr[DM2WebDB.dmUserPref.Columns.Setting.ToString()].ToString();
                    resp.userPrefList.Add(userpref);
                }
                // Missing names are resolved in one call and written to every entry whose GUID
                // matches ignoring case, because one user can have several preference rows.
                if (unkownUserIds.Count > 0)
                {
                    Dictionary<string, string> resolvedIds = new dmSecurity().GetUserNames(unkownUserIds, true);

                    if (resolvedIds != null && resolvedIds.Count > 0)
                    {
                        foreach (string id in resolvedIds.Keys)
                        {
                            foreach (DM2ContentIndexingDataContract.UserPreferenceValue pref in resp.userPrefList)
                            {
                                if (String.Equals(pref.userGUID, id, StringComparison.OrdinalIgnoreCase))
                                {
                                    pref.userName = resolvedIds[id];
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Rows already added stay in userPrefList; the error code 1003 and the exception
            // message are added alongside them.
            GlobalInitializer.getLogger().logException("UserPreferences::getUserPreferences(DC)", e);
            if (resp.err == null)
            {
                resp.err = new DM2ContentIndexingDataContract.Error();
            }
            resp.err.errorCode = 1003;
            resp.err.errLogMessage = e.Message;
        }
        GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserPreferences(DC)", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Response sent.. ");
        return resp;
    }

    /// <summary>
    /// Pages login session records for the requested users, or with an empty user string when none
    /// are given. A request without pagingConfig throws on its first use and is reported as error
    /// 1003.
    /// </summary>
    public DM2ContentIndexingMsg.GetUserSessionDetailsResp getUsersSession(DM2ContentIndexingMsg.GetUserPreferenceReq userPrefReq)
    {
        GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Request received.. ");

        DM2ContentIndexingMsg.GetUserSessionDetailsResp resp = new DM2ContentIndexingMsg.GetUserSessionDetailsResp();
        resp.err = new DM2ContentIndexingMsg.Error();
        try
        {
            int offSet = 0;
            int size = 10;
            long count = 0;
            string sortBy = "UserName";

            if (userPrefReq.pagingConfig.offset > 0)
            {
                offSet = userPrefReq.pagingConfig.offset;
            }
            if (userPrefReq.pagingConfig.limit > 0)
            {
                size = userPrefReq.pagingConfig.limit;
            }
            try
            {
                if (!String.IsNullOrEmpty(userPrefReq.pagingConfig.sortField))
                {
                    sortBy = prefs[userPrefReq.pagingConfig.sortField].ToString();
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_1, "Exception [{0}]. Error message ...\n\t{1}",
                                                        e.GetType(), e.Message);
                GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Exception [{0}] stack trace \n{1}",
                                                        e.GetType(), e.StackTrace);
                sortBy = "UserName";
            }

            if (userPrefReq.pagingConfig.sortDirection == DM2ContentIndexingMsg.SortDir.DESC)
            {
                sortBy += "  desc";
            }

            string Users = string.Empty;
            if (userPrefReq.userGUIDs != null && userPrefReq.userGUIDs.Count > 0)
            {
                Users = String.Join(";", userPrefReq.userGUIDs);
            }

            DataTable dt = new dmUserPref().getAllUsersSession(offSet, size, sortBy, ref count, Users);

            resp.totalRecords = count;
            if (dt.Rows.Count > 0)
            {
                resp.userSessionList = new List<DM2ContentIndexingMsg.UserSessionDetail>();
                DM2ContentIndexingMsg.UserSessionDetail session = null;
                foreach (DataRow dr in dt.Rows)
                {
                    session = new DM2ContentIndexingMsg.UserSessionDetail();
                    session.userGUID = dr[dmUserPref.Columns.UserGUID.ToString()].ToString();
                    session.userName = dr[dmUserPref.Columns.UserName.ToString()].ToString();
                    session.ipAddress = dr[dmUserPref.Columns.ipAddress.ToString()].ToString();
                    DateTime modifiedTime;
                    // A failed parse is not skipped here: modifiedTime stays DateTime.MinValue at
                    // 0 ticks, so lastLoginTime becomes -62135596800000.
                    DateTime.TryParse(dr[dmUserPref.Columns.modifiedTime.ToString()].ToString(), out modifiedTime);
                    session.lastLoginTime = (modifiedTime.Ticks - 621355968000000000L) / 10000L;
                    resp.userSessionList.Add(session);
                }
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_1, "Exception [{0}]. Error message ...\n\t{1}",
                                                    e.GetType(), e.Message);
            GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Exception [{0}] stack trace \n{1}",
                                                    e.GetType(), e.StackTrace);
            if (resp.err == null)
            {
                resp.err = new DM2ContentIndexingMsg.Error();
            }
            resp.err.errorCode = 1003;
            resp.err.errLogMessage = e.Message;
        }
        GlobalInitializer.getLogger().DebugLvl("UserPreferences::getUserSessions", DM2WebLib.DM2Logger.LOG_LEVEL_3, "Response Sent.. ");
        return resp;
    }
	
	/// <summary>
	/// Chooses a security preference from the cloud setup: an Exchange index server cloud uses its
	/// subtype, journal mailbox giving BasedOnRecipients and any other subtype MailboxOwnership,
	/// while an index server cloud uses the types of its Exchange backup sets. Other clouds, and
	/// missing or mixed backup set types, yield null.
	/// </summary>
	private string DecideEnduserSecurityPrefByCloud(int cloudId)
	{
		DM2WebLib.SearchProviderSubType subType;
		string security = null;
		if (dmFastServer.IsExchangeIndexServerCloud(cloudId, out subType))
		{
			security = subType == SearchProviderSubType.JournalMailbox ? BasedOnRecipients :  MailboxOwnership;
		}
		else if (IndexServerImpl.IsIndexServer(cloudId))
		{
			// Example: types [1, 1] give MailboxOwnership, [2, 3] give BasedOnRecipients, and [1,
			// 2] fall through to the log with security left null.
			List<int> exchangeBackupSetTypes = new DM2WebDB.dmClient().GetExchangeBackupSetTypes(cloudId);
			// All() is true for an empty list, so an empty list is excluded here and a cloud with
			// no Exchange backup sets reaches the "no exchange clients" log below.
			if (exchangeBackupSetTypes != null && exchangeBackupSetTypes.Count > 0 && exchangeBackupSetTypes.All(t => t == 1))
			{
				security = MailboxOwnership;
			}
			else if (exchangeBackupSetTypes != null && exchangeBackupSetTypes.Count > 0 && exchangeBackupSetTypes.All(t => t == 2
				|| t == 3))
			{
				security = BasedOnRecipients;
			}
			else
			{
				// Any non-empty list that is neither all 1 nor all 2 or 3 is logged with the
				// mixed-configuration text.
				string discoverySource = (exchangeBackupSetTypes == null || exchangeBackupSetTypes.Count <= 0)
										 ? "no exchange clients configured" : "both User mailbox and Journal Mailbox configured";
				
				GlobalInitializer.getLogger().DebugLvl("UserPreferences:DecideEndUserSecurityPrefByCloudId", DM2WebLib.DM2Logger.LOG_LEVEL_2,
																 string.Format("The cloud id [{0}] has [{1}]. So default security preference will be used",
																 cloudId, discoverySource));
			}
		}
		if (!string.IsNullOrEmpty(security))
		{
			GlobalInitializer.getLogger().DebugLvl("UserPreferences:DecideEndUserSecurityPrefByCloudId", DM2WebLib.DM2Logger.LOG_LEVEL_2,
															 string.Format("The security preference is decided as [{0}] for cloud [{1}].",
															 security, cloudId));
		}
    
		return security;
	}
	
	/// <summary>
	/// Caches the cloud decision per cloud under a key such as
	/// "EndUser_EnduserBaseOnBasedSecurity_5" for cloud 5; a null decision is stored as "NULL" so
	/// the cloud is not examined again while the entry lasts.
	/// </summary>
	private string GetEndUserSecurityPrefByCloud(int cloudId)
	{
		string cacheKey = endUserViewName + "_" + endUserBasedSecurity + "_" + cloudId.ToString();	
		GlobalInitializer.getLogger().DebugLvl("UserPreferences:GetEndUserSecurityPrefyCloud", DM2WebLib.DM2Logger.LOG_LEVEL_4, string.Format("Input Parameter => End user security for cloud [{0}] ", cloudId));
        // Load default security setting by looking into cloud settings
    	string prefValue = DM2WebLib.DM2Cache.CacheImpl.Get(cacheKey, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.UserPreferences)?.ToString();
		// A cached "NULL" is non-empty, so it is returned as is and not decided again.
		if (string.IsNullOrEmpty(prefValue))
		{
			prefValue = DecideEnduserSecurityPrefByCloud(cloudId);
			if (string.IsNullOrEmpty(prefValue))
			{
				prefValue = defaultNULLValue;
			}
			DM2Cache.CacheImpl.Add(cacheKey, prefValue, DM2Cache.CacheImpl.CacheEntity.UserPreferences);
        }
	
		GlobalInitializer.getLogger().DebugLvl("UserPreferences:GetEndUserSecurityPrefyCloud", DM2WebLib.DM2Logger.LOG_LEVEL_4, "Output : [{0}]", prefValue);
		return prefValue;
	}
	
	/// <summary>
	/// True for null, empty, or the "NULL" marker written by getPreference and
	/// GetEndUserSecurityPrefByCloud.
	/// </summary>
	private bool IsInvalidPreference(string prefValue)
	{
		return string.IsNullOrEmpty(prefValue) ||  prefValue.Equals(defaultNULLValue);	
	}
	
	/// <summary>
	/// When the AutoDecideEndUserSecurity global parameter is true, tries in turn the user's own
	/// value without defaults, the per-cloud decision and the user lookup with defaults; when it is
	/// false only the last lookup is made.
	/// </summary>
	public string getEndUserSecurityPreference (string userGUID, int cloudId)
	{
		string prefValue = null;
		if (new dmGlobalParam().GetGlobalParamAsBoolean("AutoDecideEndUserSecurity", true))
		{
			// Load user preference
			prefValue = getPreference(userGUID, endUserViewName, endUserBasedSecurity, false);
			// if user preference is not available
			if (IsInvalidPreference(prefValue))
			{
				prefValue = GetEndUserSecurityPrefByCloud(cloudId);
				// If user has not set any preferences and we could not decide on default
				if (IsInvalidPreference(prefValue))
				{
					prefValue = getPreference(userGUID, endUserViewName, endUserBasedSecurity);
				}
			}
		}
		else
		{
			prefValue = getPreference(userGUID, endUserViewName, endUserBasedSecurity);
		}
		return prefValue;
	}
}
