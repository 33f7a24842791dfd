/*
 * Works out which index-server (CIServer) endpoints a search request should go to for one cloud.
 * GetIndexServers takes the cloud's configured roles and narrows them by site mode, then by
 * requested view, then by selected clients. For each remaining role it builds an implementation
 * through Create and asks it for servers, collecting per-role failures and throwing only when no
 * server at all is found. An instance is filled by Initialize from the request and security info,
 * then maps permitted subclients to data sources, data sources to collection names, and
 * collections to URLs under the cloud's leader node. The nested RoleInfo holds a fixed role table
 * that answers file/mail support, app types and core settings by role name or by cloud.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;


using CvDotNetCoreStub;

using DM2ContentIndexingMsg;

using DM2WebDB;

using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using static Pelvevel.InfoRetrieval.Constants;

using XmlManagedMsg;
using SubclientDataSourceInfo = DM2WebDB.SubclientDataSourceInfo;

namespace com.pelvevel.biz.search
{
    public class IndexServerImpl
    {
        /// <summary>
        /// Set by the constructor; used to look up the role's app types, to fetch its default
        /// servers, and in log and error messages.
        /// </summary>
        protected string _roleName = string.Empty;
        /// <summary>
        /// Path segment that GetCIServerURL places between the server URL and the collection name.
        /// </summary>
        protected const string SOLR_PREFIX = "solr";
        /// <summary>
        /// Filled by Initialize from the first galaxy filter's appIdList; stays null when the
        /// request carries no such list.
        /// </summary>
        protected List<int> _permittedAppIds;
        protected int _cloudId;
        protected string _cloudName;
        protected string _userGuid = string.Empty;
        protected SiteMode _mode;
        /// <summary>
        /// When true, GetCIServersFromDataSources returns one leader-node entry carrying every
        /// collection instead of one entry per collection.
        /// </summary>
        protected bool _cloudMode;
        /// <summary>
        /// Replaced by the request's mode in Initialize; checked with IsSet, so Case and Source can
        /// both be on at once.
        /// </summary>
        protected ComplianceSearchMode _caseSearchMode = ComplianceSearchMode.Source;
        /// <summary>
        /// Never null after Initialize, which throws when no security info is passed.
        /// </summary>
        protected UserGalaxySecurityInfo _galaxySecurityInfo;

        /// <summary>
        /// Failures caught during compliance data-source lookups; CheckThrowException rethrows them
        /// when no server is found, otherwise PrintInnerException only logs them.
        /// </summary>
        protected List<Exception> innerExceptions = new List<Exception>();

        /// <summary>
        /// True when the cloud is an Exchange virtual cloud (first tuple item) or, failing that,
        /// when AnalyticsEngineImpl returns at least one server for it; the server lookup runs only
        /// in the second case.
        /// </summary>
        public static bool IsIndexServer(int cloudId)
        {
            bool isIndexServer = ExchangeIndexServerImpl.IsExchangeVirtualCloud(cloudId).Item1;
            if (!isIndexServer)
            {
                List<CIServer> ciServers = AnalyticsEngineImpl.GetServers(cloudId);
                isIndexServer = ciServers != null && ciServers.Any();
            }
            GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(IsIndexServer), (int)xp_debug_lvl.EDL_10_Very_Detail, "cloud {0}:{1} is index server cloud", cloudId, AnalyticsEngineImpl.GetCloudNameByCloudId(cloudId));
            return isIndexServer;
        }

        /// <summary>
        /// An Exchange virtual cloud is always mail-only; any other cloud is judged by the roles
        /// configured on it through RoleInfo.
        /// </summary>
        public static void GetIndexSeverRoleProperty(int cloudId, ref bool supportFile, ref bool supportMail)
        {
            if (ExchangeIndexServerImpl.IsExchangeVirtualCloud(cloudId).Item1)
            {
                supportFile = false;
                supportMail = true;
                return;
            }
            supportFile = RoleInfo.SupportFiles(cloudId);
            supportMail = RoleInfo.SupportMails(cloudId);
        }

        // The same, with the properties as out arguments.
        public static void GetIndexSeverRoleProperty<T>(T cloudId, out bool supportFile, out bool supportMail)
        {
            // Out parameters must be assigned before they can be passed by ref; Convert.ToInt32
            // turns, for example, a long 5 or a string "5" into 5.
            supportFile = supportMail = false;
            GetIndexSeverRoleProperty(Convert.ToInt32(cloudId), ref supportFile, ref supportMail);
        }

        /// <summary>
        /// Exact, case-sensitive match on the role name; any other name, such as "OneDrive Index"
        /// or "SharePoint Index", gets this base class carrying that name.
        /// </summary>
        public static IndexServerImpl Create(string role)
        {
            switch (role)
            {
                case "Exchange Index":
                    return new ExchangeIndexServerImpl();
                case "FileSystem Index":
                    return new FSIndexServerImpl();
                case "EDGE Drive":
                    return new EdgeIndexServerImpl();
                default:
                    return new IndexServerImpl(role);
            }
        }

        /// <summary>
        /// Added in every mode, after mode-specific roles, unless already present.
        /// </summary>
        protected static List<string> defaultRolesInAllModes = new List<string> { "Exchange Index" };

        /// <summary>
        /// With returnAll the whole RoleInfo table is returned and the defaults are not appended.
        /// In Compliance mode the roles are the setting's list plus OneDrive and SharePoint; in any
        /// other mode only the defaults. Example: a non-compliance mode gives [Exchange Index];
        /// Compliance with the setting "FileSystem Index" gives [FileSystem Index, OneDrive Index,
        /// SharePoint Index, Exchange Index].
        /// </summary>
        public static List<string> GetRolesApplicableForSearch(SiteMode mode, bool returnAll = false)
        {
            List<string> roles = null;
            if (returnAll)
            {
                return IndexServerImpl.RoleInfo.GetAllRoles();
            }
            else if (mode == SiteMode.Compliance)
            {
                object cRolesForAllModes = new DM2WebDB.dmSetting().GetSetting("ComplianceSearchIndexServerRoles");
                if (cRolesForAllModes != null)
                {
                    // The setting is a comma-separated list. Empty entries are dropped and names
                    // are trimmed, so "a,, b" gives [a, b], but a blank entry " " gives "". A
                    // non-string setting is ignored.
                    if (cRolesForAllModes as string is string cRolesInComplianceMode)
                    {
                        roles = cRolesInComplianceMode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(role => role.Trim()).ToList();
                    }
                }
                // Makes sure a list exists even when the setting is missing or not a string.
                roles = roles ?? new List<string>();
                roles.Add("OneDrive Index");
                roles.Add("SharePoint Index");
            }
            roles = roles ?? new List<string>();
            // Contains is case-sensitive, so a default spelled differently in the setting is added
            // a second time.
            defaultRolesInAllModes.ForEach(role => { if (!roles.Contains(role)) roles.Add(role); });
            GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetRolesApplicableForSearch), (int)xp_debug_lvl.EDL_10_Very_Detail, $"Roles applicable to search in {mode}:{returnAll} are : [{DM2WebLib.Utils.StringUtil.JoinValues(",", roles)}]");
            return roles;
        }

        /// <summary>
        /// Roles missing from the RoleInfo table are logged and skipped. Each supported role
        /// contributes its role-wide server list from the parameterless GetServers, with no request
        /// or user filtering. An exception is logged and whatever was gathered so far is returned,
        /// possibly before de-duplication.
        /// </summary>
        public static List<CIServer> GetIndexServersForSearch(SiteMode mode, bool returnAll)
        {
            List<CIServer> servers = new List<CIServer>();

            try
            {
                List<string> roles = GetRolesApplicableForSearch(mode, returnAll);
                foreach (string role in roles)
                {
                    if (RoleInfo.IsRoleSupported(role))
                    {
                        IndexServerImpl indexImpl = IndexServerImpl.Create(role);
                        List<CIServer> serversForRole = indexImpl.GetServers();
                        if (serversForRole != null)
                        {
                            servers.AddRange(serversForRole);
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServersForSearch), (int)xp_debug_lvl.EDL_1_Brief, $"{role} not supported for search");
                    }
                }
                // Keeps the first server per cloudID in role order; two roles both reporting cloud
                // 7 yield only the entry from the earlier role.
                servers = servers.GroupBy(server => server.cloudID).Select(server => server.FirstOrDefault()).ToList();
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(nameof(IndexServerImpl) + ":" + nameof(GetIndexServersForSearch), ex);
            }

            return servers;
        }

        /// <summary>
        /// Main lookup for one cloud: either the Exchange virtual-cloud path, or role filtering
        /// followed by a per-role server fetch. Raises CustomException for configuration and
        /// no-data cases and AggregateException when the roles themselves failed.
        /// </summary>
        public static List<CIServer> GetIndexServers(CVSearchReq req, int cloudid, UserGalaxySecurityInfo secInfo)
        {

            List<CIServer> ciServers = null;
            string cloudName = AnalyticsEngineImpl.GetCloudNameByCloudId(cloudid);
            try
            {
                List<Exception> exInner = new List<Exception>();
                if (ExchangeIndexServerImpl.IsExchangeVirtualCloud(cloudid).Item1)
                {
                    // Forces the first galaxy filter to mail so the Exchange implementation sees a
                    // mail-only request.
                    if (req.advSearchGrp?.galaxyFilter?.Count > 0)
                    {
                        req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.Msg;
                    }
                    ciServers = new ExchangeIndexServerImpl().GetServers(req, cloudid, secInfo);
                }
                else
                {
                    List<string> roles = AnalyticsEngineImpl.GetConfiguredRoles(cloudid);
                    if (roles == null || roles?.Count == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_1_Brief, $"Cloud [{cloudName}]: No roles are configured in the cloud  ");
                        throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"No roles are configured in the cloud to search");
                    }

                    // Order matters: the mode filter runs first, the view filter may rewrite the
                    // request's application type, and the client filter narrows last. FilterRoles
                    // throws when its filter list is empty, so an earlier stage can end the
                    // lookup.
                    FilterRolesForCurrentMode(req, ref roles);
                    FilterRolesForCurrentView(req, ref roles);
                    FilterRolesForSelectedClients(req, ref roles);

                    // An intersection can leave no roles without throwing, so this check is still
                    // needed after the three filters.
                    if (roles == null || roles.Count == 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_1_Brief, $"Cloud [{cloudName}]: No roles are applicable to search for selected mode / cloud / view / clients.");
                        throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"No roles applicable for current mode / cloud to search");
                    }

                    GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_5_Mid_Level, $"Cloud [{cloudName}]: Fetching server information roles {DM2WebLib.Utils.StringUtil.JoinValues(",", roles)}");

                    ciServers = new List<CIServer>();
                    foreach (string role in roles)
                    {
                        // A failing role does not stop the others. Nested AggregateExceptions are
                        // flattened so only leaf exceptions are kept.
                        try
                        {
                            IndexServerImpl indexImpl = IndexServerImpl.Create(role);
                            ciServers.AddSafeRange(indexImpl.GetServers(req, cloudid, secInfo));
                        }
                        catch (AggregateException agX)
                        {
                            agX.Log($"{nameof(IndexServerImpl)}:{nameof(GetIndexServers)}: Cloud:[{cloudid}:{cloudName}] Role[{role}]");
                            exInner.AddSafeRange(agX.Flatten().InnerExceptions);
                        }
                        catch (Exception ex)
                        {
                            GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_1_Brief, $"Cloud:[{cloudid}:{cloudName}] Role[{role}] Exception:[{ex.Message}]");
                            exInner.Add(ex);
                        }
                    }
                }

                // Only reached with nothing found, and it always throws. Failures from individual
                // roles are dropped whenever at least one server came back. On the Exchange path
                // exInner is always empty, so the result is the no-data CustomException.
                if (ciServers == null || ciServers.Count == 0)
                {
                    CheckThrowException(exInner, cloudid, cloudName, "All roles");
                }
            }
            catch (NotSupportedException ex)
            {
                // Per-role failures were already caught in the loop, so this sees exceptions
                // raised outside it, such as the view filter's mixed files/emails case; it is
                // rethrown with the not-supported error code.
                GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_1_Brief, $"Cloud [{cloudid}:{cloudName}] Failed to get server list. Error: [{ex.Message}]");
                throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL_NOT_SUPPORTED, ex.Message);
            }
            catch (CustomException)
            {
                // Passed through unchanged so its error code survives; an AggregateException falls
                // to the next catch, where it is logged and rethrown as is.
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_1_Brief, $"Cloud [{cloudid}:{cloudName}] Failed to get server list. Error: [{ex.Message}]");
                throw;
            }

            // The XML encoding runs only when very-detailed logging is on.
            if (ciServers?.Count > 0 && GlobalInitializer.IsLOG_10)
            {
                CIServers ciServerArray = new CIServers { listOfCIServer = ciServers };
                GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetIndexServers), (int)xp_debug_lvl.EDL_10_Very_Detail, "Cloud [{0}:{1}] servers:[{2}]", cloudid, cloudName, XMLEncoder.encode(ciServerArray));
            }
            return ciServers;
        }

        public IndexServerImpl(string role)
            => _roleName = role;

        /// <summary>
        /// Initialize must run first, because GetServersInternal and everything it calls read the
        /// fields it sets.
        /// </summary>
        protected virtual List<CIServer> GetServers(CVSearchReq req, int cloudId, UserGalaxySecurityInfo secInfo)
        {
            Initialize(req, cloudId, secInfo);
            return GetServersInternal();
        }

        /// <summary>
        /// The member name becomes part of the log method name in FilterRoles, for example
        /// "FilterRolesForSelectedView".
        /// </summary>
        protected enum FilterContext
        {
            CurrentMode,
            SelectedView,
            SelectedClients
        }

        /// <summary>
        /// When the request asks for files only or emails only, roles are narrowed to that kind.
        /// When it asks for both or neither, the roles decide. If every role that supports either
        /// kind is of one kind, that kind is chosen and written into the first galaxy filter. If
        /// file and mail roles are mixed, or none supports either, NotSupportedException is thrown
        /// unless new compliance search is enabled, which leaves the roles unfiltered. Example:
        /// [FileSystem Index] with no view set gives the view File and keeps [FileSystem Index].
        /// </summary>
        protected static void FilterRolesForCurrentView(CVSearchReq req, ref List<string> currentRoles)
        {
            if (currentRoles != null && currentRoles.Count > 0)
            {
                bool searchForEmails = SearchUtils.IsEmailsOnlyReq(req);
                bool searchForFiles = SearchUtils.IsFilesOnlyReq(req);
                List<string> rolesOfInterest = new List<string>();

                if (searchForFiles == searchForEmails)
                {
                    bool fileRolesSelected = false;
                    bool mailRolesSelected = false;
                    currentRoles.ForEach(role =>
                    {
                        fileRolesSelected |= RoleInfo.SupportFiles(role);
                        mailRolesSelected |= RoleInfo.SupportMails(role);
                    }
                    );
                    if (fileRolesSelected != mailRolesSelected)
                    {
                        // Without a galaxy filter no view is chosen here, so the roles pass
                        // through unfiltered.
                        if (req.advSearchGrp?.galaxyFilter.Count > 0)
                        {
                            if (fileRolesSelected)
                            {
                                searchForFiles = true;
                                req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.File;
                            }
                            else if (mailRolesSelected)
                            {
                                searchForEmails = true;
                                req.advSearchGrp.galaxyFilter[0].applicationType = CVSearchType.Msg;
                            }
                        }
                    }
                    else if (!req.EnableNewComplianceSearch())
                        throw new NotSupportedException("Both files/emails view cannot be supported for this index server");
                }

                // Files take precedence when both flags are set.
                if (searchForFiles)
                {
                    rolesOfInterest = RoleInfo.GetAllFileRoles();
                }
                else if (searchForEmails)
                {
                    rolesOfInterest = RoleInfo.GetAllMailRoles();
                }

                // An empty list means no view was chosen, and the roles are left unchanged.
                if (rolesOfInterest.Count > 0)
                {
                    currentRoles = FilterRoles(currentRoles, rolesOfInterest, FilterContext.SelectedView);
                }
            }
        }

        /// <summary>
        /// Gathers app type groups from every client in the first galaxy filter and keeps only file
        /// roles, mail roles or both, depending on what those groups contain. With no clients or no
        /// groups the roles are unchanged. If groups exist but match no known app type,
        /// rolesOfInterest stays empty and FilterRoles throws.
        /// </summary>
        protected static void FilterRolesForSelectedClients(CVSearchReq req, ref List<string> currentRoles)
        {
            if (currentRoles?.Count > 0 && req != null)
            {
                if (req.advSearchGrp?.galaxyFilter?.Count > 0)
                {
                    var clients = req.advSearchGrp.galaxyFilter[0].clients;
                    List<string> rolesOfInterest = new List<string>();
                    if (clients?.Count > 0)
                    {
                        List<string> appTypeGroups = new List<string>();
                        clients.ForEach(cl =>
                        {
                            if (cl.appTypeGroups != null && cl.appTypeGroups.Count > 0)
                            {
                                appTypeGroups.AddRange(cl.appTypeGroups);
                            }
                        });

                        if (appTypeGroups?.Count > 0)
                        {
                            // Removes repeated group keys so each one is looked up once.
                            appTypeGroups = appTypeGroups.Distinct().ToList();
                            bool fileRolesApplicable = false;
                            bool emailRolesApplicable = false;
                            foreach (var key in appTypeGroups)
                            {
                                // The key match is case-sensitive, and one matching app type of
                                // the right kind is enough to switch the flag on.
                                fileRolesApplicable |= AppTypeInfoImpl.AppTypeInfoList.Where(appType => appType.groupNameResourceKey.Equals(key)).Any(appType => appType.isFileAppType);
                                emailRolesApplicable |= AppTypeInfoImpl.AppTypeInfoList.Where(appType => appType.groupNameResourceKey.Equals(key)).Any(appType => appType.isEmailAppType);
                            }
                            if (fileRolesApplicable)
                            {
                                rolesOfInterest.AddRange(RoleInfo.GetAllFileRoles());
                            }
                            if (emailRolesApplicable)
                            {
                                rolesOfInterest.AddRange(RoleInfo.GetAllMailRoles());
                            }

                            currentRoles = FilterRoles(currentRoles, rolesOfInterest, FilterContext.SelectedClients);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No returnAll here, so outside Compliance mode only "Exchange Index" can survive:
        /// configured [FileSystem Index, Exchange Index] becomes [Exchange Index].
        /// </summary>
        protected static void FilterRolesForCurrentMode(CVSearchReq req, ref List<string> currentRoles)
        {
            if (currentRoles?.Count > 0)
            {
                List<string> rolesOfInterest = GetRolesApplicableForSearch(req.mode);
                currentRoles = FilterRoles(currentRoles, rolesOfInterest, FilterContext.CurrentMode);
            }
        }

        /// <summary>
        /// Throws when either list is null or empty. Otherwise returns the roles present in both,
        /// case-sensitive, in the order of initial and without duplicates.
        /// </summary>
        protected static List<string> FilterRoles(List<string> initial, List<string> filterWith, FilterContext context)
        {
            string method = $"FilterRolesFor{context}";
            GlobalInitializer.getLogger().DebugLvl(method, (int)xp_debug_lvl.EDL_10_Very_Detail, $" Input Roles:                      [{DM2WebLib.Utils.StringUtil.JoinValues(",", initial)}]");
            GlobalInitializer.getLogger().DebugLvl(method, (int)xp_debug_lvl.EDL_10_Very_Detail, $" Roles applicable to search are    [{DM2WebLib.Utils.StringUtil.JoinValues(",", filterWith)}]");

            if (filterWith == null || filterWith.Count == 0 || initial == null || initial.Count == 0)
            {
                GlobalInitializer.getLogger().DebugLvl(method, (int)xp_debug_lvl.EDL_1_Brief, $"{method} No roles are applicable to search");
                throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"No roles applicable to search in current context");
            }

            List<string> rolesToSearch = initial.Intersect(filterWith).ToList();
            GlobalInitializer.getLogger().DebugLvl(method, (int)xp_debug_lvl.EDL_5_Mid_Level, $"Roles to search after filtering:   [{DM2WebLib.Utils.StringUtil.JoinValues(",", rolesToSearch)}]");
            return rolesToSearch;
        }

        /// <summary>
        /// Case mode keeps permitted ids that are case subclients; source mode keeps the rest.
        /// Example: permitted [1,2,3] with case subclients [2] gives [2] for case and [1,3] for
        /// source. Each of the role's app types then asks the security info which of those ids are
        /// allowed, and the results are appended, so an id allowed under two app types appears
        /// twice.
        /// </summary>
        protected List<int> GetFilteredSubclients(bool caseClients = false)
        {
            List<int> finalSubclients = new List<int>();
            List<int> filteredSubclients = caseClients
                ? _permittedAppIds.Intersect(_galaxySecurityInfo.CaseSubClients)?.ToList()
                : _permittedAppIds.Except(_galaxySecurityInfo.CaseSubClients)?.ToList();

            if (filteredSubclients?.Count > 0)
            {
                RoleInfo.GetAppTypes(_roleName).ForEach(appType =>
                {
                    finalSubclients.AddSafeRange(_galaxySecurityInfo.GetAllowedAppSubclients(appType, filteredSubclients));
                });
            }
            return finalSubclients;
        }

        /// <summary>
        /// Always throws: an AggregateException carrying the collected failures if there are any,
        /// otherwise a no-data CustomException telling the user to check permissions.
        /// </summary>
        protected static void CheckThrowException(List<Exception> innerExceptions, int cloudId, string cloudName, string role)
        {
            string message = $"Cloud: [{cloudId}:{cloudName}] Role:[{role}]";
            if (innerExceptions?.Count > 0)
            {
                throw new AggregateException(message, innerExceptions);
            }
            throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_NODATA, $"{message} No search servers available for this user and criteria. Please check permission");
        }

        protected static void PrintInnerException(List<Exception> innerExceptions, int cloudId, string cloudName, string role)
        {
            innerExceptions?.ForEach(ie =>
            {
                // Exceptions that are not CustomException are logged with the fixed fallback code
                // 1003.
                int? errorCode = (ie as CustomException)?.ErrorCode;
                GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":InnerException", (int)xp_debug_lvl.EDL_1_Brief, $"Cloud: [{cloudId}:{cloudName}] " +
                         $"Role:[{role}]. " +
                         $"ErrorCode:[{errorCode ?? 1003}] " +
                         $"Message:[{ie.Message}] StackTrace:[{ie.StackTrace}]");
            });
        }

        /// <summary>
        /// Validation order: request and cloud id, then security info, then user guid. Fields are
        /// assigned as it goes, so a throw part-way leaves the earlier fields already updated on
        /// this instance.
        /// </summary>
        protected virtual void Initialize(CVSearchReq req, int cloudId, UserGalaxySecurityInfo secInfo)
        {
            if (req == null || cloudId == (int)PelveVelClouds.CV_CLOUDDB)
            {
                throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"Invalid search request. req is null or cloudId is invalid");
            }
            _cloudId = cloudId;
            _cloudName = AnalyticsEngineImpl.GetCloudNameByCloudId(_cloudId);
            _cloudMode = AnalyticsEngineImpl.IsCloudMode(_cloudId);
            _galaxySecurityInfo = secInfo ?? throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"Galaxy security Info not found for current user.");
            _userGuid = req?.userInformation?.userGuid;

            if (string.IsNullOrEmpty(_userGuid))
            {
                throw new CustomException((int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_FAIL, $"user information not found in search req");
            }
            _mode = req.mode;

            // Only the first galaxy filter is read; otherwise _permittedAppIds keeps its previous
            // value.
            if (req.advSearchGrp != null && req.advSearchGrp.galaxyFilter != null && req.advSearchGrp.galaxyFilter.Count > 0 && req.advSearchGrp.galaxyFilter[0].appIdList != null)
            {
                _permittedAppIds = req.advSearchGrp.galaxyFilter[0].appIdList.ToList();
            }
            _caseSearchMode = req.GetComplianceSearchMode();
        }

        /// <summary>
        /// Role-wide server list by role name alone, with no request, user or cloud filtering.
        /// </summary>
        protected virtual List<CIServer> GetServers()
            => AnalyticsEngineImpl.GetServers(_roleName);

        /// <summary>
        /// Throws through CheckThrowException when no server results, folding in earlier
        /// data-source failures. When some servers are found, those failures are only logged.
        /// </summary>
        protected virtual List<CIServer> GetServersInternal()
        {
            List<CIServer> servers = null;
            List<DataSourceCollectionInfo> dataSources = GetDataSources();

            if (dataSources?.Count > 0)
            {
                servers = GetCIServersFromDataSources(dataSources);
                if (GlobalInitializer.IsLOG_10 && servers?.Count > 0)
                {
                    CIServers ciServerArray = new CIServers { listOfCIServer = servers };
                    GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":" + nameof(GetServersInternal), (int)xp_debug_lvl.EDL_10_Very_Detail, "Cloud [{0}:{1}] Role [{2}] ServerList:[{3}]", _cloudId, _cloudName, _roleName, XMLEncoder.encode(ciServerArray));
                }
            }

            if (servers == null || servers.Count == 0)
            {
                CheckThrowException(innerExceptions, _cloudId, _cloudName, _roleName);
            }
            else
                PrintInnerException(innerExceptions, _cloudId, _cloudName, _roleName);
            return servers;
        }

        protected List<DataSourceCollectionInfo> GetDataSources()
        {
            // Only Compliance mode uses the compliance lookup; every other mode goes to the
            // end-user lookup, which throws in this class.
            switch (_mode)
            {
                case SiteMode.Compliance:
                    return GetComplianceModeDataSources();
                default:
                    return GetEndUserModeDataSources();
            }
        }

        /// <summary>
        /// The leader node is cloned so the URL and collection changes land on the copy. In cloud
        /// mode a single server is returned: with leader URL "X" and collections [c1, c2], its URL
        /// is "X/solr/c1" and it carries both collections. Otherwise each collection gets its own
        /// clone of the leader.
        /// </summary>
        protected virtual List<CIServer> GetCIServersFromDataSources(List<DataSourceCollectionInfo> dataSources)
        {
            CIServer leaderNode = AnalyticsEngineImpl.GetLeaderNode(_cloudId).Clone();
            List<CIServer> servers = new List<CIServer>();
            if (_cloudMode)
            {
                List<string> collections = GetCollections(dataSources);
                if (collections == null || collections.Count == 0)
                {
                    GlobalInitializer.getLogger().DebugLvl(nameof(IndexServerImpl) + ":GetCIServersFromDataSource", (int)xp_debug_lvl.EDL_1_Brief, $"Cloud [{_cloudId}:{_cloudName}] Role {_roleName}: Unable to find any collection information. Abandoning search ");
                    // Returning null makes GetServersInternal throw through CheckThrowException.
                    return null;
                }
                else
                {
                    leaderNode.cIServerURL = GetCIServerURL(leaderNode.cIServerURL, collections[0]);
                    leaderNode.collections = collections;
                    servers.Add(leaderNode);
                }
            }
            else
            {
                servers.AddSafeRange(BuildCIServerFromDataSources(leaderNode, dataSources));
            }
            return servers;
        }

        /// <summary>
        /// Case sources come first, then source sources are appended. Each part's failure is stored
        /// in innerExceptions so the other part can still succeed. Example: with Case and Source
        /// both set, a case lookup that finds no subclients plus a source lookup that finds 2 gives
        /// 2 data sources and one stored exception. Returns null when neither flag is set or when
        /// only Case is set and it fails.
        /// </summary>
        protected virtual List<DataSourceCollectionInfo> GetComplianceModeDataSources()
        {
            List<DataSourceCollectionInfo> collectionInfo = null;
            try
            {
                if (_caseSearchMode.IsSet(ComplianceSearchMode.Case))
                {
                    collectionInfo = GetComplianceModeCaseIndexDataSources();
                }
            }
            catch (Exception ex)
            {
                innerExceptions.Add(ex);
            }
            try
            {
                if (_caseSearchMode.IsSet(ComplianceSearchMode.Source))
                {
                    // The case part may have left the list null, or never run at all.
                    collectionInfo = collectionInfo ?? new List<DataSourceCollectionInfo>();
                    collectionInfo.AddSafeRange(GetComplianceModeSourceIndexDataSources());
                }
            }
            catch (Exception ex)
            {
                innerExceptions.Add(ex);
            }
            return collectionInfo;
        }

        protected virtual List<DataSourceCollectionInfo> GetComplianceModeSourceIndexDataSources()
        {
            // Source mode uses permitted subclients that are not case subclients.
            List<SubclientDataSourceInfo> subClients = GetSubclientsInfo(false);
            List<DataSourceCollectionInfo> dataSources = GetDataSources(subClients);
            return dataSources;
        }

        protected virtual List<DataSourceCollectionInfo> GetComplianceModeCaseIndexDataSources()
        {
            // Case mode uses permitted subclients that are case subclients.
            List<SubclientDataSourceInfo> subclients = GetSubclientsInfo(true);
            List<DataSourceCollectionInfo> dataSources = GetDataSources(subclients, true);
            return dataSources;
        }

        /// <summary>
        /// Skips data sources with no collection name and clears the version. A positive
        /// MultiNodeDataSourceId marks the server as multi-node. Servers are then de-duplicated by
        /// URL, keeping the first, so two data sources sharing a collection yield one server
        /// carrying the first one's multi-node id and schema version.
        /// </summary>
        protected List<CIServer> BuildCIServerFromDataSources(CIServer server, List<DataSourceCollectionInfo> dataSources)
        {
            List<CIServer> servers = new List<CIServer>();
            dataSources.ForEach(ds =>
            {
                if (!string.IsNullOrEmpty(ds.CollectionName))
                {
                    CIServer serverClone = server.Clone();
                    serverClone.cIServerURL = GetCIServerURL(server.cIServerURL, ds.CollectionName);
                    serverClone.version = "";
                    serverClone.multiNodeDataSourceId = ds.MultiNodeDataSourceId;
                    serverClone.isMultiNodeDataSource = serverClone.multiNodeDataSourceId > 0;
                    serverClone.schemaVersion = ds.SchemaVersion;
                    servers.Add(serverClone);
                }
            });
            return servers.DistinctBy(s => s.cIServerURL)?.ToList();
        }

        /// <summary>
        /// Throws when no subclient info results, using the compliance-case error code for case
        /// clients and the subclient-not-found code otherwise.
        /// </summary>
        protected virtual List<SubclientDataSourceInfo> GetSubclientsInfo(bool caseClients)
        {
            List<SubclientDataSourceInfo> subclients = new List<SubclientDataSourceInfo>();
            List<int> subclientIds = GetFilteredSubclients(caseClients);
            if (subclientIds?.Count > 0)
            {
                subclients = dmSubclientDataSourceInfo.GetSubclientsInfo(subclientIds, _cloudId);
            }
            if (subclients == null || subclients.Count == 0)
            {
                throw new CustomException(caseClients ? (int)LOGGER_MESSAGE_TYPE.CI_GET_SERVER_FOR_SEARCH_NODATA_FOR_COMPLIANCE_CASE : (int)LOGGER_MESSAGE_TYPE.FAIL_TO_FIND_SUBCLIENT, $"No subclients appicable to search for current user and criteria");
            }
            return subclients;
        }

        /// <summary>
        /// Looks up data sources by each subclient's DataSourceId and drops null entries and
        /// entries without a collection name.
        /// </summary>
        protected virtual List<DataSourceCollectionInfo> GetDataSources(List<SubclientDataSourceInfo> subclients, bool caseClients = false)
        {
            List<DataSourceCollectionInfo> dataSources = dmDataSourceCollectionInfo.GetDataSourcesCollectionInfo(subclients?.Select(s => s.DataSourceId));
            return dataSources?.Where(d => d != null && !string.IsNullOrEmpty(d.CollectionName))?.ToList();
        }

        /// <summary>
        /// Keeps the data sources' order and does not remove duplicate names.
        /// </summary>
        protected virtual List<string> GetCollections(List<DataSourceCollectionInfo> dataSources)
            => dataSources?.Select(d => d.CollectionName)?.Where(c => !string.IsNullOrEmpty(c))?.ToList();

        /// <summary>
        /// This exception is raised inside a per-role call, so GetIndexServers collects it as a
        /// role failure.
        /// </summary>
        protected virtual List<DataSourceCollectionInfo> GetEndUserModeDataSources()
            => throw new NotSupportedException("End user search is not supported for " + _roleName + " role");

        protected virtual List<CloudSubSourceType> GetSubSourceTypes()
            => null;

        /// <summary>
        /// Joins the parts with "/solr/" without trimming: "X" and "c1" give "X/solr/c1", and a
        /// base ending in "/" yields a double slash.
        /// </summary>
        protected string GetCIServerURL(string orgURL, string collectionName)
        {
            StringBuilder ciServerUrl = new StringBuilder();
            ciServerUrl.Append(orgURL);
            ciServerUrl.Append('/');
            ciServerUrl.Append(SOLR_PREFIX);
            ciServerUrl.Append('/');
            ciServerUrl.Append(collectionName);
            return ciServerUrl.ToString();
        }

        /// <summary>
        /// Static, in-memory table of the known index-server roles and the lookups built on it.
        /// </summary>
        public class RoleInfo
        {
            /// <summary>
            /// Read once when RoleInfo is first used. When false, the OneDrive and SharePoint roles
            /// support neither files nor mail, so they drop out of file-role lists and view
            /// filtering.
            /// </summary>
            private static readonly bool enableSharePointOneDriveSearch = new dmGlobalParam().GetGlobalParamAsBoolean("enableSharePointOneDriveSearch", false);
            protected static List<RoleDetails> _rolesDef;
            /// <summary>
            /// A struct, so FirstOrDefault with no match returns a default value: null strings and
            /// lists, zero numbers and the enum's zero value.
            /// </summary>
            public struct RoleDetails
            {
                public string roleName;
                public bool supportFile;
                public bool supportEmail;
                public CloudSourceType sourceType;
                public string standaloneCorePrefix;
                public int maxStandaloneCores;
                public List<IndexingClientType> clientTypes;
                public List<int> appTypes;
            }

            static RoleInfo()
            {
                _rolesDef = new List<RoleDetails>
            {
                new RoleDetails
                {
                    // EDGE Drive and FileSystem Index list the same app types, so
                    // GetFilteredSubclients yields the same subclients for both roles.
                    roleName = "Exchange Index",
                    supportEmail = true,
                    supportFile = false,
                    sourceType = CloudSourceType.EXCHANGE_LEGACY,
                    standaloneCorePrefix = CICorePrefix.UserMbx,
                    maxStandaloneCores = 8,
                    clientTypes = new List<IndexingClientType>(){ IndexingClientType.CLIENT_EXCHANGE_MAILBOX_AGENT },
                    appTypes = new List<int>(){ 137 }
                },
                new RoleDetails
                {
                    roleName = "EDGE Drive",
                    supportEmail = false,
                    supportFile = true,
                    sourceType = CloudSourceType.DESKTOP,
                    standaloneCorePrefix = CICorePrefix.Edge,
                    maxStandaloneCores = 8,
                    clientTypes = new List<IndexingClientType>(){
                        IndexingClientType.CLIENT_WINDOWS_FILE_SYSTEM_AGENT, IndexingClientType.CLIENT_LINUX_FILE_SYSTEM_AGENT, IndexingClientType.CLIENT_MAC_FILE_SYSTEM_AGENT,
                        IndexingClientType.CLIENT_NAS_FILER_AGENT, IndexingClientType.CLIENT_MAC_NAS_FILER_AGENT
                    },
                    appTypes = new List<int>(){ 33, 29 }
                },
                new RoleDetails
                {
                    roleName = "FileSystem Index",
                    supportEmail = false,
                    supportFile = true,
                    sourceType = CloudSourceType.FILE_SYSTEM,
                    standaloneCorePrefix = CICorePrefix.FS,
                    maxStandaloneCores = 8,
                    clientTypes = new List<IndexingClientType>(){
                        IndexingClientType.CLIENT_FILE_SERVER_AGENT
                    },
                    appTypes = new List<int>(){ 33, 29 }
                },
                new RoleDetails
                {
                    roleName = "OneDrive Index",
                    supportEmail = false,
                    supportFile = enableSharePointOneDriveSearch,
                    sourceType = CloudSourceType.ONEDRIVE,
                    standaloneCorePrefix = CICorePrefix.OneDrive,
                    maxStandaloneCores = 8,
                    clientTypes = new List<IndexingClientType>(){
                        IndexingClientType.CLIENT_SHP_DOCLIB_AGENT
                    },
                    appTypes = new List<int>(){ 200118 }
                },
                new RoleDetails
                {
                    roleName = "SharePoint Index",
                    supportEmail = false,
                    supportFile = enableSharePointOneDriveSearch,
                    sourceType = CloudSourceType.SHAREPOINT_DOCLIB,
                    standaloneCorePrefix = CICorePrefix.SharePoint,
                    maxStandaloneCores = 8,
                    clientTypes = new List<IndexingClientType>(){
                        IndexingClientType.CLIENT_SHAREPOINT_AGENT
                    },
                    appTypes = new List<int>(){ 78 }
                }
            };
            }

            /// <summary>
            /// Exact, case-sensitive match, whereas SupportFiles and SupportMails by name ignore
            /// case.
            /// </summary>
            public static bool IsRoleSupported(string roleName)
                => _rolesDef.Any(role => role.roleName.Equals(roleName));

            /// <summary>
            /// Roles come back in table order, so FileSystem Index always follows EDGE Drive in the
            /// list.
            /// </summary>
            public static List<string> GetAllFileRoles()
                => _rolesDef.Where(role => role.supportFile).Select(role => role.roleName).ToList();

            public static List<string> GetAllMailRoles()
                => _rolesDef.Where(role => role.supportEmail).Select(role => role.roleName).ToList();

            public static List<string> GetAllRoles()
                => _rolesDef.Select(role => role.roleName).ToList();

            /// <summary>
            /// A role is included when any of its client types appears in the given list.
            /// </summary>
            public static List<string> GetRolesForClients(List<IndexingClientType> clientTypes)
                => _rolesDef.Where(role => clientTypes.Any(type => role.clientTypes.Contains(type))).Select(role => role.roleName).ToList();

            /// <summary>
            /// Case-insensitive; an unknown role name gives false.
            /// </summary>
            public static bool SupportFiles(string roleName)
                => _rolesDef.Any(role => string.Equals(role.roleName, roleName, CvStringComparison.InvariantCultureIgnoreCase) && role.supportFile);

            public static bool SupportMails(string roleName)
                => _rolesDef.Any(role => string.Equals(role.roleName, roleName, CvStringComparison.InvariantCultureIgnoreCase) && role.supportEmail);

            /// <summary>
            /// True when any role configured on the cloud is a file role. Configured names missing
            /// from the table are ignored, and a cloud with no configured roles gives false.
            /// </summary>
            public static bool SupportFiles(int cloudId)
            {
                IEnumerable<RoleDetails> rolesDef = GetMatchingRolesDefinition(cloudId);
                return rolesDef?.Select(role => role.supportFile).Any(v => v) == true;
            }

            /// <summary>
            /// Returns null when the cloud has no configured roles. The Where is lazy and only runs
            /// when the caller enumerates it; the name match is case-sensitive.
            /// </summary>
            protected static IEnumerable<RoleDetails> GetMatchingRolesDefinition(int cloudId)
            {
                IEnumerable<RoleDetails> rolesDef = null;
                List<string> roles = AnalyticsEngineImpl.GetConfiguredRoles(cloudId);
                if (roles?.Count > 0)
                {
                    rolesDef = _rolesDef.Where(role => roles.Contains(role.roleName));
                }
                return rolesDef;
            }

            public static bool SupportMails(int cloudId)
            {
                IEnumerable<RoleDetails> rolesDef = GetMatchingRolesDefinition(cloudId);
                return rolesDef?.Select(role => role.supportEmail).Any(v => v) == true;
            }

            /// <summary>
            /// The getters below return the struct's default fields for an unknown role name, for
            /// example a null app type list.
            /// </summary>
            public static CloudSourceType GetSourceType(string roleName)
                => _rolesDef.FirstOrDefault(role => role.roleName == roleName).sourceType;

            public static List<int> GetAppTypes(string roleName)
                    => _rolesDef.FirstOrDefault(role => role.roleName == roleName).appTypes;

            public static string GetStandaloneCorePrefix(string roleName)
                => _rolesDef.FirstOrDefault(role => role.roleName == roleName).standaloneCorePrefix;

            public static int GetMaxStandaloneCores(string roleName)
                => _rolesDef.FirstOrDefault(role => role.roleName == roleName).maxStandaloneCores;
        }
    }
}
