/*
 * Serves administrator preference requests. It reads and writes preference rows through
 * dmAdminPref, builds default-value option lists for the preference screen, and pages the content
 * indexing server list. A write request passes through isValidAdminPrefReq, then, for updates
 * only, through AdminPreferenceValidator, which prunes entries in place and collects coded
 * messages. It then goes through FillUserInformation, XML encoding, the database call and
 * createList, which maps result rows back to AdminPreferenceValue objects; after a successful
 * update, expireCacheEntries drops cached preference entries. The end-user and compliance view
 * GUIDs are static, loaded lazily by initializeViewIds, and shared by every instance and by the
 * nested validator; performAdminPrefOperation, getAdminPreference, getDefaultAdminPreference and
 * getCIServers catch their own exceptions and report numeric error codes on the response.
 */
using com.pelvevel.biz.dataService;
using DM2WebDB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using System.Text;
using CvEntitiesMsg;
using com.pelvevel.biz.security;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.common;
using pelvevel.utils;

using ILogger = com.pelvevel.biz.legacy.ILogger;
using GlobalInitializer = com.pelvevel.biz.legacy.GlobalInitializer;
using DM2WebLib.Utils;
using static DM2ContentIndexingMsg.dataitemdetails;
using com.pelvevel.biz.search;

public class AdminPreference
{
    /// <summary>
    /// Shared by all instances and read by the nested validator. Both start empty and are filled by
    /// initializeViewIds, which callers invoke whenever either is still empty, so a failed lookup
    /// is retried on a later request.
    /// </summary>
    static String endUserGUID = string.Empty, complianceGUID = string.Empty;

    /// <summary>
    /// Fills userInfoList for preferences that carry only userGUIDs, so the XML sent to the
    /// database holds each user's security entity type. It first gathers the GUIDs of those
    /// preferences into a map with type 0 and resolves them all in one GetUserOrGroupNames call. It
    /// stores each returned EntityType, then builds a UserInformation per GUID. A GUID the lookup
    /// does not return keeps type 0. Preferences that already have a non-empty userInfoList are
    /// left as they are, and nothing is queried when no preference needs filling.
    /// </summary>
    private void FillUserInformation(GetAdminPrefOperReq adminPrefReq)
    {
        Dictionary<string, int> userGuids = new Dictionary<string, int>();
        foreach (AdminPreferenceValue pref in adminPrefReq.adminPrefList)
        {
            if (pref.userInfoList == null || pref.userInfoList.Count <= 0)
            {
                if (pref.userGUIDs != null && pref.userGUIDs.Count > 0)
                {
                    foreach (string uId in pref.userGUIDs)
                    {
                        // Indexer assignment rather than Add, so a GUID listed by several
                        // preferences, or twice in one, is stored once and queried once.
                        userGuids[uId] = 0;
                    }
                }
            }
        }
        if (userGuids.Count > 0)
        {
            DataTable dt = new dmSecurity().GetUserOrGroupNames(userGuids, true);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string userGUID = dr.Field<string>(dmSecurity.OutColumns_GetUserNameFromGUID.Id.ToString());
                    string userName = dr.Field<string>(dmSecurity.OutColumns_GetUserNameFromGUID.UserName.ToString());
                    int entityType = dr.Field<int>(dmSecurity.OutColumns_GetUserNameFromGUID.EntityType.ToString());
                    // Overwrites the placeholder 0 with the entity type the security lookup
                    // returned for that GUID.
                    userGuids[userGUID] = entityType;
                }
            }
            // Uses the same condition as the first pass, so only preferences that contributed
            // GUIDs get entries. A preference with two GUIDs, one resolved and one not returned,
            // ends with two UserInformation items, the second cast from 0.
            foreach (AdminPreferenceValue pref in adminPrefReq.adminPrefList)
            {
                if (pref.userInfoList == null || pref.userInfoList.Count == 0)
                {
                    if (pref.userGUIDs != null)
                    {
                        foreach (string uId in pref.userGUIDs)
                        {
                            UserInformation info = new UserInformation
                            {
                                userGuid = uId,
                                entityType = (AppMsg.SecurityEntityType)(userGuids.ContainsKey(uId) ? userGuids[uId] : 0)
                            };
                            if (pref.userInfoList == null)
                            {
                                pref.userInfoList = new List<UserInformation>();
                            }
                            pref.userInfoList.Add(info);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles Update and Delete requests. On success the response carries the rows the database
    /// returned, mapped by createList, and err is null. Invalid input gives code 1001, and any
    /// exception gives 1005. Validator messages are attached in either case whenever there are any,
    /// so a caller can receive both a pruned save and the names of the entries that were dropped.
    /// </summary>
    public GetAdminPrefResp performAdminPrefOperation(GetAdminPrefOperReq adminPrefReq)
    {
        string errMsg = "";
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::performAdminPrefOperation", 3, "Request received.. ");

        GetAdminPrefResp dm2Resp = new GetAdminPrefResp();
        // Placeholder on the valid path: it is replaced by createList's result, which is null when
        // mapping succeeds.
        dm2Resp.err = new Error();
        dmAdminPref adminPrefDB = null;

        List<string> messageList = new List<string>();
        try
        {
            // One incomplete entry rejects the whole request. A null request or null list throws
            // inside this check and ends in code 1005.
            if (isValidAdminPrefReq(adminPrefReq))
            {
                if (adminPrefReq.operationType == CommonMsg.OperationType.Update)
                {
                    // Only updates are pruned. The validator removes entries from
                    // adminPrefReq.adminPrefList in place and the same request object comes back,
                    // so a delete reaches the database unfiltered.
                    adminPrefReq = removeInvalidEntries(adminPrefReq, ref messageList);
                }
                
                // If pruning returned null, an empty request replaces it so encoding and the
                // database call still run. A list emptied by the validator is not replaced and is
                // sent as it is.
                if(adminPrefReq == null)
                {
                    adminPrefReq = new GetAdminPrefOperReq();
                    GlobalInitializer.getLogger().DebugLvl("AdminPreference::performAdminPrefOperation", 2, "AdminPreferenceValue list is empty after removing invalid entries");
                }
                dm2Resp.adminPrefList = null;
                List<AdminPreferenceValue> rowsOut = new List<AdminPreferenceValue>();
                dm2Resp.err = new Error();
                adminPrefDB = new dmAdminPref();

                // Runs after validation, so the AllUserOnly and LimitedUserOnly checks saw
                // userInfoList only as the caller sent it. Entries filled here reach the database
                // but were not part of those checks.
                FillUserInformation(adminPrefReq);
                // The whole request, including operationType and the filled user lists, is
                // serialized to XML and passed as a single argument to adminPrefOperation.
                string inputXML = XMLHelper.encode(adminPrefReq);

                dm2Resp.err = createList(adminPrefDB.adminPrefOperation(inputXML), ref rowsOut);
                Audit oAudit = new Audit();
                // The audit runs after the database call whether or not createList reported an
                // error.
                oAudit.searchAdminAudit(adminPrefReq);
                if (rowsOut != null)
                {
                    dm2Resp.adminPrefList = rowsOut;
                }   

                // Cache entries are expired only when mapping the result succeeded;
                // expireCacheEntries further limits this to updates.
                if (dm2Resp.err == null && adminPrefReq != null)
                {
                    expireCacheEntries(adminPrefReq);
                }
            }
            else
            {
                if (dm2Resp.err == null)
                {
                    dm2Resp.err = new Error();
                }
                // Code 1001 marks a request rejected by isValidAdminPrefReq. The request XML goes
                // only to the debug log, not to the response.
                dm2Resp.err.errorCode = 1001;
                dm2Resp.err.errLogMessage = "Invalid Inputs";
                errMsg = string.Format("Invalid Inputs : {0}", adminPrefReq != null ? XMLHelper.encode(adminPrefReq) : "");
                GlobalInitializer.getLogger().DebugLvl("AdminPreference::performAdminPrefOperation", 3, errMsg);
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::performAdminPrefOperation", e);
            if (dm2Resp.err == null)
            {
                dm2Resp.err = new Error();
            }
            // Code 1005 covers an exception anywhere on the valid path, including serialization,
            // the database call and the audit.
            dm2Resp.err.errorCode = 1005;
            dm2Resp.err.errLogMessage = e.StackTrace;
        }

        // Placed after the try, so messages collected before a failure are still returned
        // alongside the error.
        if (messageList != null && messageList.Count > 0)
        {
            dm2Resp.messageList = messageList;
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::performAdminPrefOperation", 3, "Response Sent.. ");
        return dm2Resp;
    }

    /// <summary>
    /// Reads stored preferences filtered by view ids, preference names and the custom flag, each
    /// set as a named parameter on dmAdminPref before getAdminPref runs. Lists are joined with
    /// semicolons, so view ids ["v1","v2"] become "v1;v2", and a null list leaves that parameter
    /// unset. On success err is null, and a createList failure yields 1003. An exception here,
    /// including a null filter request, yields 1005 with adminPrefList cleared.
    /// </summary>
    public GetAdminPrefResp getAdminPreference(GetAdminPrefFilterReq adminPrefFilter)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getAdminPreference", 3, "Request received.. ");

        GetAdminPrefResp dm2Resp = new GetAdminPrefResp();
        dmAdminPref adminPrefDB = new dmAdminPref();

        dm2Resp.err = null;
        try
        {
            adminPrefDB[dmAdminPref.columns.isFilterCondition.ToString()] = true;
            if (adminPrefFilter.viewIdList != null)
            {
                adminPrefDB[dmAdminPref.eFilterCondition.ViewIds.ToString()] = String.Join(";", adminPrefFilter.viewIdList.ToArray());
            }
            if (adminPrefFilter.prefsList != null)
            {
                adminPrefDB[dmAdminPref.eFilterCondition.UserPrefsName.ToString()] = String.Join(";", adminPrefFilter.prefsList.ToArray());
            }
            // The flag is passed as 1 or 0 rather than as a bool.
            adminPrefDB[dmAdminPref.eFilterCondition.IsCustom.ToString()] = adminPrefFilter.isCustom ? 1 : 0;
            dm2Resp.adminPrefList = null;
            List<AdminPreferenceValue> rowsOut = new List<AdminPreferenceValue>();
            dm2Resp.err = createList(adminPrefDB.getAdminPref(), ref rowsOut);
            if (rowsOut != null)
            {
                dm2Resp.adminPrefList = rowsOut;
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::getAdminPreference", 1, "Exception [{0}]. Error message ...\n\t{1}",
                                               e.GetType(), e.Message);
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::getAdminPreference", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
            if (dm2Resp.err == null)
            {
                dm2Resp.err = new Error();
            }
            dm2Resp.err.errorCode = 1005;
            dm2Resp.err.errLogMessage = e.Message;
            if (dm2Resp.adminPrefList != null)
            {
                dm2Resp.adminPrefList = null;
            }
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getAdminPreference", 3, "Response SEnt.. ");
        return dm2Resp;
    }

    /// <summary>
    /// Builds, for each default-preference row, the field's control type, data type, option list
    /// and initial default, then attaches the list of views. Rows come from getDefaultAdminPref
    /// filtered by the requested names, the custom flag and the site mode. Index and exchange
    /// options come from the content indexing servers visible to the logged-in user, and advSearch
    /// options from the advanced search groups. Every other field uses a comma-separated list
    /// stored in the row. A row whose control type does not parse, or whose server or group lookup
    /// throws, is logged and left out rather than failing the whole response.
    /// </summary>
    public GetAdminDefaultPrefResp getDefaultAdminPreference(GetAdminDefaultPrefReq adminDefReq)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getDefaultAdminPreference", 3, "Request received.. ");
        GetAdminDefaultPrefResp dm2Resp = new GetAdminDefaultPrefResp();
        // This Error instance stays in the response on success too; only code 1003 and a message
        // mark a failure.
        dm2Resp.err = new Error();
        dmAdminPref adminPrefDB = new dmAdminPref();
        try
        {
            AdminPrefDefaultValue adminDefValue;
            DataItemObject commDataItem = null;
            string queryFilterIds = string.Empty;
            string siteMode = string.Empty;
            // Loads the shared view GUIDs if either is still empty. A failed load leaves them
            // empty and is retried on a later call.
            if (string.IsNullOrEmpty(endUserGUID) || string.IsNullOrEmpty(complianceGUID))
            {
                initializeViewIds();
            }
            if (adminDefReq.prefNames != null)
            {
                // Names are joined with semicolons, so ["index","advSearch"] gives
                // "index;advSearch".
                queryFilterIds = String.Join(";", adminDefReq.prefNames.ToArray());
            }
            //site mode should be at least default in case of empty..
            if (adminDefReq.siteMode == SiteMode.empty)
            {
                siteMode = SiteMode.@default.ToString();
            }
            else
            {
                siteMode = adminDefReq.siteMode.ToString();
            }

            CvEntitiesMsg.UserEntity user = new CvEntitiesMsg.UserEntity();
            // The logged-in user's GUID scopes the index and exchange server lookups below.
            LogInInfo.GetLoggedInUserInfo(out user);

            DataTable dt = adminPrefDB.getDefaultAdminPref(queryFilterIds, adminDefReq.isCustom,siteMode);
            // With no rows, adminDefPrefList stays null rather than empty, and the method only
            // logs.
            if (dt != null && dt.Rows.Count > 0)
            {
                dm2Resp.adminDefPrefList = new List<AdminPrefDefaultValue>();
                adminDefValue = null;
                foreach (DataRow dr in dt.Rows)
                {
                    adminDefValue = new AdminPrefDefaultValue();
                    adminDefValue.fieldName = dr[dmAdminPref.eDefaultFields.Name.ToString()].ToString();
                    try
                    {
                        // Enum.Parse accepts a member name or a numeric string. Anything else
                        // throws, and the row is skipped through continue, so it never reaches the
                        // response.
                        adminDefValue.UIControlType = (eUIControlType)Enum.Parse(typeof(eUIControlType), dr[dmAdminPref.eDefaultFields.ControlType.ToString()].ToString());
                    }
                    catch (Exception e)
                    {
                        GlobalInitializer.getLogger().logException("AdminPreference::getDefaultAdminPreference", e);
                        adminDefValue = null;
                        continue;
                    }
                    if (adminDefValue != null)
                    {
                        adminDefValue.dataType = dr[dmAdminPref.eDefaultFields.DataType.ToString()].ToString();
                        // index and exchange share the server-based branch, and advSearch uses
                        // search groups. Every other name falls through to the stored option list.
                        if (EDMUserPreference.index.ToString().Equals(adminDefValue.fieldName) || EDMUserPreference.exchange.ToString().Equals(adminDefValue.fieldName))
                        {
                            try
                            {
                                // The request's site mode is passed as given, so SiteMode.empty
                                // reaches this lookup rather than the defaulted siteMode string.
                                // The first server returned becomes the initial default.
                                CIServer defaultCIServer = CIServerImpl.getDefaultCIServers(user.userGUID, adminDefReq?.siteMode ?? SiteMode.@default, ComplianceSearchMode.Relaxed)?.FirstOrDefault();
                                if (defaultCIServer != null)
                                {
                                    adminDefValue.initialDefaultValue = new DataItemObject() { id = defaultCIServer.cloudID, name = defaultCIServer.engineName };
                                }
                                List<CIServer> ciServersDefaultList = CIServerImpl.getCIServersForDisplay(adminDefReq?.siteMode ?? SiteMode.@default, user.userGUID, ComplianceSearchMode.Relaxed);
                                
                                adminDefValue.defaultValues = new List<DataItemObject>();

                                // Each display server becomes an option with cloudID as id and
                                // engineName as name. If no default server was found, the first
                                // display server becomes the initial default.
                                ciServersDefaultList.ForEach(delegate (CIServer server)
                                {
                                    commDataItem = new DataItemObject() { id = server.cloudID, name = server.engineName };
                                    if(adminDefValue.initialDefaultValue == null)
                                    {
                                        adminDefValue.initialDefaultValue = commDataItem;
                                    }
                                    adminDefValue.defaultValues.Add(commDataItem);
                                });
                            }
                            catch (Exception e)
                            {
                                GlobalInitializer.getLogger().logException("AdminPreference::getDefaultAdminPreference", e);
                                // A failure in either server lookup drops this row from the
                                // response instead of failing the method.
                                continue;
                            }
                        }
                        else if (EDMUserPreference.advSearch.ToString().Equals(adminDefValue.fieldName))
                        {
                            try
                            {
                                GetAdvanceSearchGroupDataReq request = new GetAdvanceSearchGroupDataReq();
                                // ViewName takes the request's site mode name as given, not the
                                // defaulted one, and groupId is passed as -1.
                                request.ViewName = adminDefReq.siteMode.ToString();
                                request.groupId = -1;
                                AdvanceSearchCriteria obj_asc = new AdvanceSearchCriteria();
                                GetAdvanceSearchGroupDataResp response = obj_asc.GetAdvSearchGroupData(request);
                                string adv_defvalue = dr[dmAdminPref.eDefaultFields.SystemDefaultValue.ToString()].ToString();
                                commDataItem = new DataItemObject();
                                try
                                {
                                    // The stored default is parsed as a GroupName. A member name
                                    // gives its value and name. A numeric string parses without
                                    // throwing, so a number not defined in GroupName leaves id and
                                    // name unset. Text that is neither throws and falls back to
                                    // GroupName.All.
                                    object adv_enum_value = Enum.Parse(typeof(GroupName), adv_defvalue);
                                    if (adv_enum_value != null && Enum.IsDefined(typeof(GroupName), adv_enum_value))
                                    {
                                        commDataItem.id = (int)adv_enum_value;
                                        commDataItem.name = Enum.GetName(typeof(GroupName), commDataItem.id);
                                    }
                                }
                                catch
                                {
                                    commDataItem.id = (int)GroupName.All;
                                    commDataItem.name = GroupName.All.ToString();
                                }
                                adminDefValue.initialDefaultValue = commDataItem;
                                // Options are listed only when the group lookup returns groups.
                                // Otherwise defaultValues stays unset while the initial default is
                                // still sent.
                                if (response != null && response.searchGroupData != null && response.searchGroupData.Count > 0)
                                {
                                    adminDefValue.defaultValues = new List<DataItemObject>();
                                    foreach (AdvanceSearchGroupData groupData in response.searchGroupData)
                                    {
                                        commDataItem = new DataItemObject();
                                        commDataItem.id = groupData.groupID;
                                        commDataItem.name = groupData.groupName;
                                        adminDefValue.defaultValues.Add(commDataItem);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                GlobalInitializer.getLogger().logException("AdminPreference::getDefaultAdminPreference", e);
                                continue;
                            }
                        }
                        else // default values..
                        {
                            // The stored list is split on commas and trimmed, so "Low, Medium
                            // ,High" yields three options named "Low", "Medium" and "High". These
                            // options carry a name only, no id.
                            string valueOption = dr[dmAdminPref.eDefaultFields.DefaultValueSystemList.ToString()].ToString();
                            if (!String.IsNullOrEmpty(valueOption))
                            {
                                adminDefValue.defaultValues = new List<DataItemObject>();
                                foreach (string optionValue in valueOption.Split(','))
                                {
                                    commDataItem = new DataItemObject();
                                    commDataItem.name = optionValue.Trim();
                                    adminDefValue.defaultValues.Add(commDataItem);
                                }
                            }

                            commDataItem = new DataItemObject();
                            // The initial default is the raw stored value and is not checked
                            // against the option list.
                            commDataItem.name = dr[dmAdminPref.eDefaultFields.SystemDefaultValue.ToString()].ToString();
                            adminDefValue.initialDefaultValue = commDataItem;
                        }
                        // put the vslues here..
                        dm2Resp.adminDefPrefList.Add(adminDefValue);
                    }
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("AdminPreference::getDefaultAdminPreference", 2, "No Rows are returned...");
            }
            dt = null;
            commDataItem = null;
            // The view list is fetched on every call, including when no default rows were found.
            dm2Resp.viewNames = getViewNames(adminPrefDB.getViewNames(@" "));
        }
        catch(Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::getDefaultAdminPreference", e);
            // On failure adminDefPrefList is cleared, so a failing call does not return a
            // half-built list.
            dm2Resp.err.errorCode = 1003;
            dm2Resp.err.errLogMessage = e.Message;
            if(dm2Resp.adminDefPrefList != null)
            {
                dm2Resp.adminDefPrefList = null;
            }
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getDefaultAdminPreference", 3, "Response Sent.. ");
        return dm2Resp;
    }

    /// <summary>
    /// Accepts only Delete and Update. Every entry must carry userPrefName and viewId, and an
    /// update entry must also carry modifiedBy and userPrefValue. One bad entry rejects the whole
    /// request, while an empty list passes.
    /// </summary>
    private bool isValidAdminPrefReq(GetAdminPrefOperReq adminPrefReq)
    {
        if (adminPrefReq.operationType != CommonMsg.OperationType.Delete && adminPrefReq.operationType != CommonMsg.OperationType.Update)
        {
            return false;
        }

        foreach (AdminPreferenceValue preferenceValue in adminPrefReq.adminPrefList)
        {
            if (String.IsNullOrEmpty(preferenceValue.userPrefName) || String.IsNullOrEmpty(preferenceValue.viewId))
            {
                return false;
            }

            if (adminPrefReq.operationType == CommonMsg.OperationType.Update)
            {
                if (String.IsNullOrEmpty(preferenceValue.modifiedBy) || String.IsNullOrEmpty(preferenceValue.userPrefName) || String.IsNullOrEmpty(preferenceValue.userPrefValue) || String.IsNullOrEmpty(preferenceValue.viewId))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Runs AdminPreferenceValidator over the request's list, which drops entries whose view, user
    /// scope or value breaks a rule for their name. It then replaces messageList with the
    /// validator's messages and returns the same request object it was given, now pruned. An
    /// exception is logged and swallowed, leaving the list and the messages as they were at that
    /// point.
    /// </summary>
    private GetAdminPrefOperReq removeInvalidEntries(GetAdminPrefOperReq adminPrefReq, ref List<string> messageList)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::removeInvalidEntries", 3, "Request received.. ");
        GetAdminPrefOperReq validPrefOperation = null;
        try
        {
            validPrefOperation = new GetAdminPrefOperReq();
            validPrefOperation = adminPrefReq;
            if (messageList == null)
            {
                messageList = new List<string>();
            }
            // The validator compares view ids with the shared GUIDs, so they are loaded here
            // before validation starts.
            if (String.IsNullOrEmpty(endUserGUID) || String.IsNullOrEmpty(complianceGUID))
            {
                initializeViewIds();
            }
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::removeInvalidEntries", 5, "Message Structure before removing invalid entries : \t"+XMLHelper.encode(adminPrefReq));

            AdminPreferenceValidator prefValidator = new AdminPreferenceValidator();
            prefValidator.ValidatePreferences(adminPrefReq.adminPrefList);

            // Replaces the caller's list through the ref parameter rather than appending to it.
            messageList = prefValidator.ErrorMessages;
            
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::removeInvalidEntries", 5, "Message Structure after removing invalid entries : \t" + XMLHelper.encode(adminPrefReq));
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::removeInvalidEntries", e);
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::removeInvalidEntries", 3, "Response Sent.. ");
        return validPrefOperation;
    }

    /// <summary>
    /// Holds a mask of PrefApplicabilityFlag rules per preference name and checks each submitted
    /// entry against every rule in its mask. Failures and messages accumulate in instance fields
    /// and are never cleared, so each request uses a fresh instance. Names absent from
    /// ValidatePrefList pass unchecked.
    /// </summary>
    private class AdminPreferenceValidator
    {
        /// <summary>
        /// Powers of two, so several rules combine in one mask. A failure is recorded under the
        /// single flag that failed, never under a combination.
        /// </summary>
        [Flags]
        public enum PrefApplicabilityFlag
        {
            None = 0,
            EndUserOnly = 1,                      // Value meant to apply EndUser view only
            AllUserOnly = 2,                      // Value meant to apply to All users 
            LimitedUserOnly = 4,                  // Value meant to apply to limited users
            ValidateValue = 8,                    // ValuePath will be validated before saving
            ComplianceOnly = 16,                  // Preference is Applicable for compliance search only
        }

        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so all instances share
        /// it.
        /// </summary>
        private static Dictionary<string, PrefApplicabilityFlag> ValidatePrefList = new Dictionary<string, PrefApplicabilityFlag>();

        /// <summary>
        /// Maps each failed rule to the names that broke it. The HashSet keeps a name once per rule
        /// even if several entries with that name fail.
        /// </summary>
        private Dictionary<PrefApplicabilityFlag, HashSet<string>> invalidPreferences = new Dictionary<PrefApplicabilityFlag, HashSet<string>>();
        private List<string> errorMessageList = new List<string>();
        /// <summary>
        /// Failed entries are collected during the scan and removed afterwards, since removing from
        /// a List while enumerating it with foreach throws.
        /// </summary>
        private List<DM2ContentIndexingMsg.AdminPreferenceValue> removePrefList = new List<DM2ContentIndexingMsg.AdminPreferenceValue>();

        /// <summary>
        /// system, userName and password combine ComplianceOnly with AllUserOnly and ValidateValue.
        /// Such an entry must target the compliance view, carry no user list and pass IsValidValue.
        /// defaultAdvSearchGroup needs the end-user view, a non-empty user list and a value without
        /// "*".
        /// </summary>
        static AdminPreferenceValidator()
        {
            ValidatePrefList[EDMUserPreference.mrlIndexServerCloudId.ToString()] =
                                                                                PrefApplicabilityFlag.EndUserOnly |
                                                                                PrefApplicabilityFlag.AllUserOnly;
            ValidatePrefList[EDMUserPreference.indexServerCloudId.ToString()] = 
                                                                                PrefApplicabilityFlag.EndUserOnly |
                                                                                PrefApplicabilityFlag.AllUserOnly;
            ValidatePrefList[EDMUserPreference.exchange.ToString()] =
                                                                                PrefApplicabilityFlag.EndUserOnly |
                                                                                PrefApplicabilityFlag.AllUserOnly;
            ValidatePrefList[EDMUserPreference.defaultAdvSearchGroup.ToString()] =
                                                                                PrefApplicabilityFlag.EndUserOnly |
                                                                                PrefApplicabilityFlag.LimitedUserOnly |
                                                                                PrefApplicabilityFlag.ValidateValue;
            ValidatePrefList[EDMUserPreference.system.ToString()] =
                                                                                PrefApplicabilityFlag.AllUserOnly |
                                                                                PrefApplicabilityFlag.ValidateValue|
                                                                                PrefApplicabilityFlag.ComplianceOnly;

            ValidatePrefList[EDMUserPreference.userName.ToString()] =
                                                                                PrefApplicabilityFlag.AllUserOnly |
                                                                                PrefApplicabilityFlag.ValidateValue |
                                                                                PrefApplicabilityFlag.ComplianceOnly;
            ValidatePrefList[EDMUserPreference.password.ToString()] =
                                                                                PrefApplicabilityFlag.AllUserOnly |
                                                                                PrefApplicabilityFlag.ValidateValue |
                                                                                PrefApplicabilityFlag.ComplianceOnly;
        }

        public List<string> ErrorMessages
        {
            get
            {
                return errorMessageList;
            }
        }

        /// <summary>
        /// defaultAdvSearchGroup must not contain "*". A password is decoded with dmConf.decodePass
        /// and re-encrypted in place, and a decode failure marks it invalid. userName must contain
        /// a backslash. system must be a UNC path or an existing directory.
        /// </summary>
        private bool IsValidValue(AdminPreferenceValue pref)
        {
            bool validValue = true;
            if (pref.userPrefName.Equals(EDMUserPreference.defaultAdvSearchGroup.ToString()))
            {
                validValue = !pref.userPrefValue.Contains("*");
            }
            else if (pref.userPrefName.Equals(EDMUserPreference.password.ToString()))
            {
                try
                {
                    // Mutates the submitted entry, so the value from getEncryptedString is what
                    // reaches the XML and the database.
                    string decodedString = dmConf.decodePass(pref.userPrefValue);
                    pref.userPrefValue = dmConf.getEncryptedString(decodedString);
                }
                catch
                {
                    validValue = false;
                }
            }
            else if (pref.userPrefName.Equals(EDMUserPreference.userName.ToString()))
            {
                validValue = pref.userPrefValue.Contains(@"\");
            }
            else if (pref.userPrefName.Equals(EDMUserPreference.system.ToString()))
            {
                validValue = WebUtilities.CheckUncPath(pref.userPrefValue) || CVDirectory.Exists(pref.userPrefValue);
            }
            return validValue;
        }

        /// <summary>
        /// Creates the set for a rule on first use, then adds the name.
        /// </summary>
        private void AddToInvalidPrefList(PrefApplicabilityFlag invalidFlag, string prefName, Dictionary<PrefApplicabilityFlag, HashSet<string>> invalidPreferences)
        {
            if (!invalidPreferences.ContainsKey(invalidFlag))
            {
                invalidPreferences[invalidFlag] = new HashSet<string>();
            }
            invalidPreferences[invalidFlag].Add(prefName);
        }

        /// <summary>
        /// Runs every rule in the entry's mask without stopping at the first failure, so all broken
        /// rules are recorded and each produces a message. flag ends as the last failing rule,
        /// which matters only for the None test. Example: defaultAdvSearchGroup sent for another
        /// view with no user list and value "a*" fails EndUserOnly, LimitedUserOnly and
        /// ValidateValue, and is listed under all three.
        /// </summary>
        private bool IsPreferenceValid(AdminPreferenceValue pref)
        {
            PrefApplicabilityFlag flag = PrefApplicabilityFlag.None;
            if (ValidatePrefList.ContainsKey(pref.userPrefName))
            {
                PrefApplicabilityFlag maskFlag = ValidatePrefList[pref.userPrefName];
                if (maskFlag.HasFlag(PrefApplicabilityFlag.EndUserOnly))
                {
                    if (pref.viewId != endUserGUID)
                    {
                        flag = PrefApplicabilityFlag.EndUserOnly;
                        AddToInvalidPrefList(flag, pref.userPrefName, invalidPreferences);
                        GlobalInitializer.getLogger().DebugLvl("AdminPreference:validatePref", 2, "Preference Name [{0}] applicable only for endUser View: ", pref.userPrefName);
                    }
                }

                if (maskFlag.HasFlag(PrefApplicabilityFlag.AllUserOnly))
                {
                    // userInfoList is checked as supplied by the caller, since FillUserInformation
                    // runs only after validation.
                    if (pref.userInfoList != null && pref.userInfoList.Count > 0)
                    {
                        flag = PrefApplicabilityFlag.AllUserOnly;
                        AddToInvalidPrefList(flag, pref.userPrefName, invalidPreferences);
                        GlobalInitializer.getLogger().DebugLvl("AdminPreference:validatePref", 2, "Preference Name [{0}] applicable only for AllUsers : ", pref.userPrefName);
                    }
                }

                if (maskFlag.HasFlag(PrefApplicabilityFlag.LimitedUserOnly))
                {
                    if (pref.userInfoList == null || pref.userInfoList.Count == 0)
                    {
                        flag = PrefApplicabilityFlag.LimitedUserOnly;
                        AddToInvalidPrefList(flag, pref.userPrefName, invalidPreferences);
                        GlobalInitializer.getLogger().DebugLvl("AdminPreference:validatePref", 2, "Preference Name [{0}] applicable only for LimitedUsers : ", pref.userPrefName);
                    }
                }


                if (maskFlag.HasFlag(PrefApplicabilityFlag.ValidateValue))
                {
                    if (!IsValidValue(pref))
                    {
                        flag = PrefApplicabilityFlag.ValidateValue;
                        AddToInvalidPrefList(flag, pref.userPrefName, invalidPreferences);
                        GlobalInitializer.getLogger().DebugLvl("AdminPreference:validatePref", 2, "Preference Name [{0}] has invalid value ", pref.userPrefName);
                    }
                }
                if (maskFlag.HasFlag(PrefApplicabilityFlag.ComplianceOnly))
                {
                    if (pref.viewId != complianceGUID)
                    {
                        flag = PrefApplicabilityFlag.ComplianceOnly;
                        AddToInvalidPrefList(flag, pref.userPrefName, invalidPreferences);
                        GlobalInitializer.getLogger().DebugLvl("AdminPreference:validatePref", 2, "Preference Name [{0}] applicable only for compliance view: ", pref.userPrefName);
                    }
                }
            }
            return (flag == PrefApplicabilityFlag.None);
        }
        
        /// <summary>
        /// Adds one message per failed rule: the rule's code, followed by each offending name after
        /// "^^", for example "Invalid_Value^^password^^system". Names follow the HashSet's
        /// enumeration order.
        /// </summary>
        private void FormErrorMessageList()
        {
            foreach (var key in invalidPreferences.Keys)
            {
                HashSet<string> prefNames = invalidPreferences[key];
                if (prefNames != null && prefNames.Count > 0)
                {
                    string errMsg = string.Empty;
                    switch (key)
                    {
                        case PrefApplicabilityFlag.EndUserOnly:
                            errMsg = "Applicable_For_EndUserView_Only";
                            break;
                        case PrefApplicabilityFlag.AllUserOnly:
                            errMsg = "Not_Applicable_For_LimitedUserSelection_Only";
                            break;
                        case PrefApplicabilityFlag.LimitedUserOnly:
                            errMsg = "Not_Applicable_For_AllUserSelection";
                            break;
                        case PrefApplicabilityFlag.ValidateValue:
                            errMsg = "Invalid_Value";
                            break;
                        case PrefApplicabilityFlag.ComplianceOnly:
                            errMsg = "Applicable_For_Compliance_View_Only";
                            break;
                    }
                    StringBuilder sb = new StringBuilder(errMsg);
                    foreach (var prefName in prefNames)
                    {
                        sb.Append("^^");
                        sb.Append(prefName);
                    }
                    errorMessageList.Add(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Scans all entries first, builds the messages, then removes the failed entries from the
        /// caller's list, so the list passed in is changed in place.
        /// </summary>
        public void ValidatePreferences(List<AdminPreferenceValue> adminPrefList)
        {
            foreach (AdminPreferenceValue pref in adminPrefList)
            {
                if (!IsPreferenceValid(pref))
                {
                    removePrefList.Add(pref);
                }
            }

            FormErrorMessageList();

            if (removePrefList != null && removePrefList.Count > 0)
            {
                foreach (AdminPreferenceValue item in removePrefList)
                {
                    // Removes every list element equal to the failed entry under ==, so the entry
                    // goes even if it appears more than once.
                    adminPrefList.RemoveAll(pref => pref == item);
                }
            }
        }
    }

    /// <summary>
    /// Maps result rows to AdminPreferenceValue objects appended to adminPrefList. It returns null
    /// on success, or an Error with code 1003 if a row throws; rows mapped before the failure stay
    /// in the list. index values pass through CIServerImpl.ValidateCIValue, and password values are
    /// replaced by StringUtil.GetPasswordRepresentation. A null or empty table only logs and
    /// returns null.
    /// </summary>
    internal Error createList(DataTable resultValue, ref List<AdminPreferenceValue> adminPrefList)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::createList", 3, "Request received.. ");
        Error err = null;
        try
        {
            AdminPreferenceValue adminPrefValue = null;
            if (resultValue != null && resultValue.Rows != null && resultValue.Rows.Count > 0)
            {
                foreach (DataRow dr in resultValue.Rows)
                {
                    adminPrefValue = new AdminPreferenceValue();
                    adminPrefValue.viewId = dr[dmAdminPref.ePreferenceValue.ViewId.ToString()].ToString();
                    adminPrefValue.userPrefName = dr[dmAdminPref.ePreferenceValue.UserPrefName.ToString()].ToString();
                    if (EDMUserPreference.index.ToString().Equals(adminPrefValue.userPrefName))
                    {
                        adminPrefValue.userPrefValue = CIServerImpl.ValidateCIValue(dr[dmAdminPref.ePreferenceValue.UserPrefValue.ToString()].ToString(), CIServerImpl.ELEMENT_BACKUP_INDEX, SiteMode.empty);
                    }
                    else if (EDMUserPreference.password.ToString().Equals(adminPrefValue.userPrefName))
                    {
                        adminPrefValue.userPrefValue = StringUtil.GetPasswordRepresentation(Convert.ToString(dr[dmAdminPref.ePreferenceValue.UserPrefValue.ToString()]));
                    }
                    else
                    {
                        adminPrefValue.userPrefValue = dr[dmAdminPref.ePreferenceValue.UserPrefValue.ToString()].ToString();
                    }
                    adminPrefValue.createdBy = dr[dmAdminPref.ePreferenceValue.CreatedUserId.ToString()].ToString();
                    adminPrefValue.modifiedBy = dr[dmAdminPref.ePreferenceValue.ModifiedUserId.ToString()].ToString();
                    DateTime dModified;
                    DateTime.TryParse(dr[dmAdminPref.ePreferenceValue.TimeModified.ToString()].ToString(),out dModified);
                    // Subtracting the tick count of 1970-01-01 and dividing by 10,000 gives
                    // milliseconds since the Unix epoch, so 1970-01-02 00:00 yields 86,400,000. A
                    // failed TryParse leaves DateTime.MinValue, giving -62,135,596,800,000. The
                    // Kind is not converted, so a local time is counted as if it were UTC.
                    adminPrefValue.modifiedTime = (dModified.Ticks - 621355968000000000L) / 10000L;
                    // The same variable is reused, and TryParse overwrites it, so a failed
                    // creation-time parse gives MinValue rather than the modified time.
                    DateTime.TryParse(dr[dmAdminPref.ePreferenceValue.TimeCreated.ToString()].ToString(), out dModified);
                    adminPrefValue.createTime = (dModified.Ticks - 621355968000000000L) / 10000L;
                    adminPrefList.Add(adminPrefValue);
                }
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("AdminPreference::createList", 3, "No AdminPreference found");
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::createList", 1, "Exception [{0}]. Error message ...\n\t{1}",
                                               e.GetType(), e.Message);
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::createList", 3, "Exception [{0}] stack trace \n{1}", e.GetType(), e.StackTrace);
            if (err == null)
            {
                err = new Error();
            }
            err.errorCode = 1003;
            err.errLogMessage = e.Message;
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::createList", 3, "Response Sent.. ");
        return err;
    }

    /// <summary>
    /// Runs only for updates with a list. For each entry with modifiedBy, a non-admin index
    /// preference drops the cache entry keyed by modifiedBy. An admin preference drops the entry
    /// from dmAdminPref.getCacheKey for its name. It then drops each affected user's per-user entry
    /// named by SearchUtils.GetCustomEntityName. Failures are logged and swallowed, so they never
    /// change the response.
    /// </summary>
    private void expireCacheEntries(GetAdminPrefOperReq adminPrefReq)
    {
        try
        {
            if ((adminPrefReq != null) && (adminPrefReq.adminPrefList != null) && (adminPrefReq.operationType == CommonMsg.OperationType.Update))
            {
                // lets verify if we really need to expire the cache entries or not..
                GlobalInitializer.getLogger().DebugLvl("AdminPreference::expireCacheEntries", 5, "About to verify if cache entries are to be expired");
                foreach (AdminPreferenceValue pref in adminPrefReq.adminPrefList)
                {
                    // Entries without modifiedBy are skipped entirely, including their per-user
                    // entries.
                    if (!String.IsNullOrEmpty(pref.modifiedBy))
                    {
                        if (!adminPrefReq.isAdminPref)
                        {
                            if (EDMUserPreference.index.ToString().Equals(pref.userPrefName))
                            {
                                CacheImpl.Remove(pref.modifiedBy);
                            }
                        }
                        else
                        {
                            CacheImpl.Remove(dmAdminPref.getCacheKey(pref.userPrefName));
                        }
                        List<string> listofUserGUIDs = pref.userGUIDs;
                        if (adminPrefReq.isAdminPref && listofUserGUIDs == null)
                        {
                            // For an admin entry without userGUIDs, the affected users come from
                            // the cached ALL_USERS list. Taking that list also removes it from the
                            // cache, so within one request only the first such entry finds it.
                            object _listOfUserGuids = CacheImpl.Get(CacheCustomEntity.ALL_USERS.ToString(), CacheCustomEntity.ALL_USERS.ToString());
                            if (_listOfUserGuids != null)
                            {
                                listofUserGUIDs = (List<string>)_listOfUserGuids;
                                CacheImpl.Remove(CacheCustomEntity.ALL_USERS.ToString());
                            }
                        }

                        if (listofUserGUIDs != null)
                        {
                            GlobalInitializer.getLogger().DebugLvl("AdminPreference::expireCacheEntries", 2, "Dropping user prefernce cache for [{0}] users - Started", listofUserGUIDs.Count);
                            foreach (string userId in listofUserGUIDs)
                            {
                                // GUIDs come from the request's userGUIDs or the cached list, not
                                // from the userInfoList filled earlier.
                                CacheImpl.Remove(SearchUtils.GetCustomEntityName(CacheCustomEntity.ALL_USERS, userId));
                            }
                            GlobalInitializer.getLogger().DebugLvl("AdminPreference::expireCacheEntries", 2, "Dropping user prefernce cache for [{0}] users - Finished", listofUserGUIDs.Count);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::expireCacheEntries", e);
        }
    }

    /// <summary>
    /// Turns rows with UserName and UserGUID columns into items numbered from 0 in row order. A
    /// missing column is logged, and the items built so far are returned.
    /// </summary>
    private List<DataItemObject> getUsers(DataTable resultValue)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getUsers", 3, "Request received.. ");
        List<DataItemObject> returnResult = new List<DataItemObject>();
        try
        {
            int count = 0;
            DataItemObject item = null;
            if (resultValue != null && resultValue.Rows.Count > 0)
            {
                foreach (DataRow dr in resultValue.Rows)
                {
                    item = new DataItemObject();
                    item.id = count++;
                    item.name = dr["UserName"].ToString();
                    item.nameGUID = dr["UserGUID"].ToString();
                    returnResult.Add(item);
                }
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::getUsers", e);
        }
        return returnResult;
    }

    /// <summary>
    /// Same shape as getUsers, for the ViewName and Id columns. A null table throws inside the try,
    /// so the result is an empty list rather than an error.
    /// </summary>
    private List<DataItemObject> getViewNames(DataTable resultValue)
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::getViewNames", 3, "Request received.. ");
        List<DataItemObject> returnResult = new List<DataItemObject>();
        try
        {
            int count = 0;
            DataItemObject item = null;
            foreach (DataRow dr in resultValue.Rows)
            {
                item = new DataItemObject();
                item.id = count++;
                item.name = dr["ViewName"].ToString();
                item.nameGUID = dr["Id"].ToString();
                returnResult.Add(item);
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::getViewNames", e);
        }
        return returnResult;
    }

    /// <summary>
    /// Loads the two shared view GUIDs, passing 1 to dmAdminPref.getViewId for endUserGUID and 2
    /// for complianceGUID. A failure is logged and leaves the fields as they were, so callers that
    /// test for empty values try again later.
    /// </summary>
    private void initializeViewIds()
    {
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::initializeViewIds", 3, "Request received.. ");
        try
        {
            endUserGUID = dmAdminPref.getViewId(1);
            complianceGUID = dmAdminPref.getViewId(2);
            GlobalInitializer.getLogger().DebugLvl("AdminPreference::initializeViewIds", 2, "EnduUser Id :[{0}]\nCompliance Id :[{1}]", endUserGUID, complianceGUID);
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException("AdminPreference::initializeViewIds", e);
        }
        GlobalInitializer.getLogger().DebugLvl("AdminPreference::initializeViewIds", 3, "Request received.. ");
    }

    /// <summary>
    /// Returns one page of content indexing servers from dmFastServer.GetFastServers, keeping only
    /// rows with a server name. The sort column must name a Columns_GetFastServers member,
    /// otherwise FastServerHostName is used. Offset and limit are corrected and written back into
    /// the caller's pageConfig. totalRecords is the filtered count before paging. An empty page
    /// gives error 1002 and an exception gives 1003; ErrList is set either way and is empty on
    /// success.
    /// </summary>
    public GetCIServerResp getCIServers(DM2ContentIndexingMsg.PagingConfig pageConfig)
    {

        string methodName = "AdminPreference::getCIServers";
        GlobalInitializer.getLogger().DebugLvl(methodName, 3, "Request received.. ");

        GetCIServerResp dm2Response = null;
        List<Error> listOfError = new List<Error>();
        var dm2Error = default(Error);

        try
        {
            dm2Response = new GetCIServerResp();
            var fastServersDT = (new dmFastServer()).GetFastServers();
            if (string.IsNullOrEmpty(pageConfig.sortField))
            {
                pageConfig.sortField = dmFastServer.Columns_GetFastServers.FastServerHostName.ToString();
            }
            else
            {
                try
                {
                    // Enum.Parse is case-sensitive here, so "fsname" is rejected and replaced by
                    // FastServerHostName. A numeric string parses to that value's name.
                    pageConfig.sortField = Enum.Parse(typeof(dmFastServer.Columns_GetFastServers), pageConfig.sortField).ToString(); ;
                }
                catch (Exception ex)
                {
                    GlobalInitializer.getLogger().DebugLvl(methodName, 1, "Invalid Column name [ {0} ] to sort", pageConfig.sortField);
                    GlobalInitializer.getLogger().logException(methodName, ex);
                    pageConfig.sortField = dmFastServer.Columns_GetFastServers.FastServerHostName.ToString();
                }
            }
            // Example: offset -5 and limit 0 become offset 0 and limit 10.
            pageConfig.offset = pageConfig.offset < 0 ? 0 : pageConfig.offset;
            pageConfig.limit = pageConfig.limit < 1 ? 10 : pageConfig.limit;
            
            string filterCond = string.Empty;
            int totalRecordsWithoutPaging = 0;
            // Produces " FSName IS NOT NULL ", which is passed to the paging helper as its filter
            // condition.
            filterCond = string.Format(" {0} IS NOT NULL ", dmFastServer.Columns_GetFastServers.FSName.ToString());
            var dataRows = performPagingForDataTable(fastServersDT, pageConfig, filterCond, ref totalRecordsWithoutPaging);
            dm2Response.totalRecords = totalRecordsWithoutPaging;
            if (dataRows != null && dataRows.Count > 0)
            {
                dm2Response.listOfCIServer = new List<CIServer>();
                foreach (var itemRow in dataRows)
                {
                    // The filter excludes null names, but empty names are skipped here, so a page
                    // can hold fewer servers than limit.
                    if (!string.IsNullOrEmpty(itemRow[dmFastServer.Columns_GetFastServers.FSName.ToString()].ToString()))
                    {
                        var ciServer = new CIServer();
                        ciServer.cIServerURL = itemRow[dmFastServer.Columns_GetFastServers.FSName.ToString()].ToString();
                        // The direct casts require ClientId and CloudId to arrive as int values,
                        // whereas basePort is parsed from the column's text.
                        ciServer.clientId = (int)itemRow[dmFastServer.Columns_GetFastServers.ClientId.ToString()];
                        ciServer.clientName = itemRow[dmFastServer.Columns_GetFastServers.ClientName.ToString()].ToString();
                        ciServer.cloudID = (int)itemRow[dmFastServer.Columns_GetFastServers.CloudId.ToString()];
                        ciServer.basePort = int.Parse(itemRow[dmFastServer.Columns_GetFastServers.BasePort.ToString()].ToString());
                        ciServer.hostName = itemRow[dmFastServer.Columns_GetFastServers.FastServerHostName.ToString()].ToString();
                        ciServer.version = itemRow[dmFastServer.Columns_GetFastServers.Version.ToString()].ToString();
                        dm2Response.listOfCIServer.Add(ciServer);
                    }
                }
                GlobalInitializer.getLogger().DebugLvl(methodName, 3, "Total number of CIServer : [{0}]", dm2Response.listOfCIServer.Count);
            }

            // Reached with a null list whenever the page had no rows, which gives code 1002 even
            // when totalRecords is above 0, for example with an offset past the end.
            if (dm2Response.listOfCIServer == null || dm2Response.listOfCIServer.Count < 1)
            {
                GlobalInitializer.getLogger().DebugLvl(methodName, 1, "No CIServer Found or Url for CIServer  is null");
                dm2Error = new Error();
                dm2Error.errorCode = 1002;
                dm2Error.errLogMessage = "NO CI SErver Found";
                listOfError.Add(dm2Error);
            }
        }
        catch (Exception e)
        {
            GlobalInitializer.getLogger().logException(methodName, e);
            dm2Error = new Error();
            dm2Error.errorCode = 1003;
            dm2Error.errLogMessage = e.Message;
            listOfError.Add(dm2Error);
        }
        if (dm2Response != null)
        {
            dm2Response.ErrList = listOfError;
        }
        GlobalInitializer.getLogger().DebugLvl(methodName, 3, "Response sent..");
        return dm2Response;
    }

    /// <summary>
    /// Converts the message PagingConfig to the data contract type with GenericConverter. It then
    /// hands the table, the page settings and the filter to the common paging helper, which also
    /// sets totalRecordsWithoutPaging. If the conversion returns null, this method returns null and
    /// leaves the count untouched.
    /// </summary>
    public static List<DataRow> performPagingForDataTable(DataTable dt, DM2ContentIndexingMsg.PagingConfig pageConfig, string filterCond, ref int totalRecordsWithoutPaging)
    {
        var pagingConfigService = com.pelvevel.biz.common.utils.GenericConverter(pageConfig, typeof(DM2ContentIndexingDataContract.PagingConfig));
        if (pagingConfigService != null)
        {
            return com.pelvevel.biz.common.utils.performPagingForDataTable(dt, pagingConfigService as DM2ContentIndexingDataContract.PagingConfig, filterCond, ref totalRecordsWithoutPaging);
        }
        return null;
    }

}
