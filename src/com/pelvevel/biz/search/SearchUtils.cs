using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.DM2Cache;
using DM2WebLib.Security;
using Newtonsoft.Json;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.tags;
using pelvevel.utils;
using CIEngineRole = Pelvevel.InfoRetrieval.Constants.CIEngineRole;
using IRBoolOp = Pelvevel.InfoRetrieval.IRBooleanOperator;
using IRValueDataType = Pelvevel.InfoRetrieval.ValueDataType;
using IRValueType = Pelvevel.InfoRetrieval.ValueType;
using MsgBoolOp = DM2ContentIndexingMsg.IRBooleanOperator;
using MsgValueDataType = DM2ContentIndexingMsg.ValueDataType;
using MsgValueType = DM2ContentIndexingMsg.ValueType;

namespace com.pelvevel.biz.search
{
    // Helpers shared by the search classes: request parameters, query-layer criteria built from request filters, user, domain and galaxy security lookups, engine roles and previews.
    public class SearchUtils
    {
        // Folder under which previews generated on demand are kept, one folder per document and content mode.
        public const string baseFolder = "GeneratedPreviews";

        private const string COMPRESSED_PREVIEW_EXTENSION = ".zip";
        private const string SHOW_EMAILS_ONLY = "SHOW_EMAILS_ONLY";
        private const string SHOW_FILES_ONLY = "SHOW_FILES_ONLY";
        private const string SEARCH_REQUEST_TYPE = "SEARCH_REQUEST_TYPE";
        private const string PREVIEW_SERVICE_GENERATE = "/genPreview/";
        private const string PREVIEW_SERVICE_ANALYSE = "/doAnalysis/";

        #region Request parameters

        // "true" in any case, or a non-zero number, is true; anything else, null included, is false.
        public static bool ConvertParamValueToBool(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            value = value.Trim();
            return bool.TryParse(value, out bool flag) ? flag : long.TryParse(value, out long number) && number != 0;
        }

        public static string StringReplace(string value, char oldChar, char newChar)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : value.Replace(oldChar, newChar);
        }

        // Adds the query parameter, or sets its value when the request has it already.
        public static void AddSearchQueryParam(CVSearchReq req, string name, string value)
        {
            req.searchProcessingInfo = req.searchProcessingInfo ?? new SearchProcessingInfo();
            req.searchProcessingInfo.queryParams = req.searchProcessingInfo.queryParams ?? new List<SearchParameters>();
            SearchParameters param = req.searchProcessingInfo.queryParams.Find(p => p.param == name);
            if (param == null)
            {
                req.searchProcessingInfo.queryParams.Add(new SearchParameters { param = name, value = value });
            }
            else
            {
                param.value = value;
            }
        }

        // Adds the query parameter; an existing one keeps its value unless overwrite is set.
        public static void AddSearchQueryParamDataContract(DM2ContentIndexingDataContract.CVSearchReq req, string name, string value, bool overwrite)
        {
            req.searchProcessingInfo = req.searchProcessingInfo ?? new DM2ContentIndexingDataContract.SearchProcessingInfo();
            req.searchProcessingInfo.queryParams = req.searchProcessingInfo.queryParams ?? new List<DM2ContentIndexingDataContract.SearchParameters>();
            DM2ContentIndexingDataContract.SearchParameters param = req.searchProcessingInfo.queryParams.Find(p => p.param == name);
            if (param == null)
            {
                req.searchProcessingInfo.queryParams.Add(new DM2ContentIndexingDataContract.SearchParameters { param = name, value = value });
            }
            else if (overwrite)
            {
                param.value = value;
            }
        }

        private static string GetQueryParam(CVSearchReq req, string name)
        {
            return req?.searchProcessingInfo?.queryParams?.Find(p => string.Equals(p.param, name, StringComparison.OrdinalIgnoreCase))?.value;
        }

        public static bool IsEmailsOnlyReq(CVSearchReq req)
        {
            return ConvertParamValueToBool(GetQueryParam(req, SHOW_EMAILS_ONLY));
        }

        public static bool IsFilesOnlyReq(CVSearchReq req)
        {
            return ConvertParamValueToBool(GetQueryParam(req, SHOW_FILES_ONLY));
        }

        // True when the request is served by an Exchange virtual cloud, which holds mails only.
        public static bool IsExchangeVirtualCloud(CVSearchReq req)
        {
            return req?.listOfCIServer?.Any(server => ExchangeIndexServerImpl.IsExchangeVirtualCloud(server.cloudID).Item1) == true;
        }

        public static bool IsFilterPresentInRequest(CVSearchReq req, string fieldName)
        {
            CvAdvancedSearchGroup group = req?.advSearchGrp;
            if (group == null)
            {
                return false;
            }
            IEnumerable<CVSearchGroup> searchGroups = (group.fileFilter ?? new List<CVSearchGroup>())
                .Concat(group.emailFilter ?? new List<CVSearchGroup>())
                .Concat(group.commonFilter ?? new List<CVSearchGroup>())
                .Concat(group.customFilter ?? new List<CVSearchGroup>());
            return searchGroups.Any(g => g?.filter?.filters?.Any(f => string.Equals(f.field, fieldName, StringComparison.OrdinalIgnoreCase)) == true);
        }

        // The request type named by the SEARCH_REQUEST_TYPE parameter; otherwise a request without a user is a galaxy (administrative) request and one with a user an end-user request.
        public static SearchReqType GetSearchReqType(CVSearchReq req)
        {
            string named = GetQueryParam(req, SEARCH_REQUEST_TYPE);
            if (!string.IsNullOrWhiteSpace(named) && Enum.TryParse(named, true, out SearchReqType reqType))
            {
                return reqType;
            }
            bool hasUser = !string.IsNullOrEmpty(req?.userInformation?.userGuid) || !string.IsNullOrEmpty(req?.userInformation?.userName);
            return hasUser ? SearchReqType.user : SearchReqType.GALAXY;
        }

        public static bool isCaseManagerSearch(CVSearchReq req)
        {
            return req?.advSearchGrp?.caseList?.Count > 0;
        }

        // A file-level analytics search over more than one client.
        public static bool isFLAAggregateReq(CVSearchReq req)
        {
            return GetSearchReqType(req) == SearchReqType.eFLA_SEARCH
                && req.advSearchGrp?.galaxyFilter?.FirstOrDefault()?.clients?.Count > 1;
        }

        public static string GetCustomEntityName(CacheCustomEntity entity, string userGuid)
        {
            return string.Format("{0}_{1}", entity, userGuid);
        }

        // App types of the app type group named after the search type; null when there is no such group, which means no restriction.
        public static HashSet<int> GetGlobalAppTypes(Enum searchType)
        {
            var groups = AppTypeInfoImpl.AppTypeGroupMap;
            string key = searchType?.ToString();
            return key != null && groups != null && groups.ContainsKey(key) ? new HashSet<int>(groups[key]) : null;
        }

        public static string Serialize<T>(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        // A deep copy made through XML serialisation.
        public static T GetCopyOf<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(Serialize(source)))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        #endregion

        #region Query-layer criteria

        // The message and the query layer name their boolean operators alike.
        public static IRBoolOp GetBooleanOperator(MsgBoolOp op)
        {
            return (IRBoolOp)Enum.Parse(typeof(IRBoolOp), op.ToString());
        }

        // The message value types mirror the query layer's; data types convert by number.
        public static IRValueType GetValType(MsgValueType valType)
        {
            if (valType == null)
            {
                return null;
            }
            IRValueType result = BuildValueType((IRValueDataType)(int)valType.valTyp);
            if (valType.modifiers != null)
            {
                foreach (Modifier modifier in valType.modifiers)
                {
                    result.InsertModifier(modifier.field, modifier.value, (IRValueDataType)(int)modifier.valDataType);
                }
            }
            return result;
        }

        public static MsgValueType GetValType(IRValueType valType)
        {
            if (valType == null)
            {
                return null;
            }
            return new MsgValueType
            {
                valTyp = (MsgValueDataType)(int)valType.ValTyp,
                modifiers = valType.Modifiers?.Select(m => new Modifier { value = m.Val }).ToList()
            };
        }

        // Index id fields (JOBID, ...) hold numbers; the others are matched as strings.
        public static MsgValueType getValueTypeForField(string field)
        {
            bool isId = field != null && field.EndsWith("ID", StringComparison.OrdinalIgnoreCase);
            return new MsgValueType { valTyp = isId ? MsgValueDataType.NUMBER : MsgValueDataType.VALUE_TYPE_STR };
        }

        public static IRValueType BuildValueType(IRValueDataType dataType)
        {
            IRValueType valueType = new IRValueType();
            valueType.ValTyp = dataType;
            return valueType;
        }

        // A string value type carrying one modifier, e.g. exact match taken as is.
        public static IRValueType BuildLiteralValueType(ModifierType modifierType, ModifierValue modifierValue)
        {
            IRValueType valueType = BuildValueType(IRValueDataType.TYPE_STRING);
            valueType.InsertModifier(modifierType.ToString(), modifierValue.ToString(), IRValueDataType.TYPE_STRING);
            return valueType;
        }

        public static ValueOperatorSet BuildValuesOperatorSet(IRValueType valueType, List<string> values, MsgBoolOp op)
        {
            ValueOperatorSet valOpSet = null;
            BuildValuesOperatorSet(valueType, values, op, ref valOpSet);
            return valOpSet;
        }

        public static ValueOperatorSet BuildValuesOperatorSet(MsgValueType valueType, List<string> values, MsgBoolOp op)
        {
            return BuildValuesOperatorSet(GetValType(valueType), values, op);
        }

        // Adds the values to the set, creating the set with the given type and operator when there is none yet.
        public static void BuildValuesOperatorSet(IRValueType valueType, List<string> values, MsgBoolOp op, ref ValueOperatorSet valOpSet)
        {
            if (valOpSet == null)
            {
                valOpSet = new ValueOperatorSet();
                valOpSet.Type = valueType;
                valOpSet.ValueOperator = GetBooleanOperator(op);
            }
            if (values != null && values.Count > 0)
            {
                valOpSet.AddValues(values);
            }
        }

        public static ValueOperatorSet BuildValueOperatorSet(IRValueType valueType, string value, MsgBoolOp op)
        {
            return BuildValuesOperatorSet(valueType, new List<string> { value }, op);
        }

        public static void BuildValueOperatorSet(IRValueType valueType, string value, MsgBoolOp op, ref ValueOperatorSet valOpSet)
        {
            BuildValuesOperatorSet(valueType, new List<string> { value }, op, ref valOpSet);
        }

        // Entity values of all entity fields share one set; each value is stored as "field:value".
        public static void BuildEntityValuesOperatorSet(string field, MsgValueType valueType, List<string> values, MsgBoolOp op, ref ValueOperatorSet valOpSet)
        {
            BuildValuesOperatorSet(GetValType(valueType), values?.Select(v => field + ":" + v).ToList(), op, ref valOpSet);
        }

        public static IRFilterCriteriaGroup BuildFilterCriteriaGroup(string groupName, string field, ValueOperatorSet valOpSet)
        {
            IRFilterCriteriaGroup criteria = new IRFilterCriteriaGroup(groupName);
            BuildFilterCriteriaGroup(field, valOpSet, ref criteria);
            return criteria;
        }

        public static void BuildFilterCriteriaGroup(string field, ValueOperatorSet valOpSet, ref IRFilterCriteriaGroup criteria)
        {
            criteria.FieldValueMap[field] = valOpSet;
        }

        public static CriteriaGroupBinder BuildCriteriaGroupBinder(string groupName, MsgBoolOp groupsOp, MsgBoolOp supplementaryBoolOp, MsgBoolOp supplementaryBindingOp)
        {
            CriteriaGroupBinder binder = new CriteriaGroupBinder(groupName);
            binder.GroupsBindingOperator = GetBooleanOperator(groupsOp);
            binder.SupplementaryGroupBoolOperator = GetBooleanOperator(supplementaryBoolOp);
            binder.SupplementaryGroupBindingOperator = GetBooleanOperator(supplementaryBindingOp);
            return binder;
        }

        // The group identifier names the group; a request group without one takes the caller's name.
        public static string GetGroupName(GroupName groupIdentifier, string defaultName)
        {
            return Enum.IsDefined(typeof(GroupName), groupIdentifier) && (int)groupIdentifier != 0 ? groupIdentifier.ToString() : defaultName;
        }

        // The message search mode names the query-layer search type; unnamed modes are plain FQL queries.
        public static IRContextInfo.SearchType GetSearchType(SearchMode mode)
        {
            return Enum.TryParse(mode.ToString(), true, out IRContextInfo.SearchType searchType) ? searchType : IRContextInfo.SearchType.XMLFql;
        }

        // One criteria group for a filter: its fields with their values, bound by the filter's operator; null when no field gives values.
        public static IRFilterCriteriaGroup TransformCVSearchFilterToCriteriaGroup(CVSearchFilter filter, string groupName,
            Func<FieldValue, ValueOperatorSet> transform)
        {
            IRFilterCriteriaGroup criteria = null;
            foreach (FieldValue field in filter?.filters ?? new List<FieldValue>())
            {
                ValueOperatorSet valOpSet = transform(field);
                if (valOpSet == null)
                {
                    continue;
                }
                if (criteria == null)
                {
                    criteria = new IRFilterCriteriaGroup(groupName);
                    criteria.IntraGroupBooleanOperator = GetBooleanOperator(filter.interFilterOP);
                }
                BuildFilterCriteriaGroup(field.field, valOpSet, ref criteria);
            }
            return criteria;
        }

        public static ValueOperatorSet GenericTransformToValueOperatorSet(FieldValue field)
        {
            if (field?.fieldValues?.values == null || field.fieldValues.values.Count == 0)
            {
                return null;
            }
            return BuildValuesOperatorSet(field.fieldValues.valtype, field.fieldValues.values.Select(v => v.Trim()).ToList(), field.intraFieldOp);
        }

        #endregion

        #region Content-indexing state and engine roles

        public static List<string> GetCIState(CIResultType resultType, SiteMode mode)
        {
            return SearchImpl.GetCIState(resultType, mode);
        }

        public static List<string> GetCIStatus(CIResultType resultType)
        {
            return SearchImpl.GetCIState(resultType, SiteMode.UNKNOWN);
        }

        // Default options of an index write: the backup core, ticks increased, default version flag.
        public static AppMsg.IndexingOptions GetDefaultIndexingOption()
        {
            return new AppMsg.IndexingOptions
            {
                coreType = AppMsg.IndexCoreType.BACKUP_CORE,
                increaseTicks = true,
                versionFlag = AppMsg.VersionFlags.COPY_FLAG_DEFAULT
            };
        }

        // The indexing client type named like the engine type; file system when none is.
        public static IndexingClientType GetIndexingClientType(Enum engineType)
        {
            return Enum.TryParse(engineType.ToString(), true, out IndexingClientType clientType) ? clientType : IndexingClientType.FILE_SYSTEM;
        }

        public static string GetRoleName(int appId)
        {
            return GetRoleName(new dmClient().GetIndexingClientType(appId));
        }

        public static string GetRoleName(AppMsg.AnalyticsEngineType engineType)
        {
            return GetRoleName(GetIndexingClientType(engineType));
        }

        // The engine role that indexes the client type; the edge role, which served every client before roles, otherwise.
        private static string GetRoleName(IndexingClientType clientType)
        {
            switch (clientType)
            {
                case IndexingClientType.NFS: return CIEngineRole.NFSRole;
                case IndexingClientType.FILE_SYSTEM: return CIEngineRole.FSRole;
                case IndexingClientType.VIRTUAL_MACHINE: return CIEngineRole.VirtualMachineRole;
                case IndexingClientType.EXCHANGE: return CIEngineRole.ExchangeRole;
                case IndexingClientType.CLOUD_PAAS: return CIEngineRole.CloudPaaSRole;
                case IndexingClientType.ACTIVE_DIRECTORY: return CIEngineRole.ActiveDirectoryRole;
                case IndexingClientType.SHAREPOINT: return CIEngineRole.SharePointRole;
                case IndexingClientType.ONE_DRIVE: return CIEngineRole.OneDriveRole;
                case IndexingClientType.DYNAMIC365: return CIEngineRole.Dynamic365Role;
                case IndexingClientType.TEAMS: return CIEngineRole.TeamsRole;
                default: return CIEngineRole.EdgeRole;
            }
        }

        // Role and core of the subclient the request's galaxy filter names first; null when it names none.
        public static CIEngineRoleDetails GetCIEngineRoleDetails(CVSearchReq req)
        {
            int appId = req?.advSearchGrp?.galaxyFilter?.FirstOrDefault(g => g?.appIdList?.Count > 0)?.appIdList[0] ?? 0;
            return appId == 0 ? null : new CIEngineRoleDetails { Role = GetRoleName(appId) };
        }

        // Prefix of the role's standalone cores; empty for roles without one.
        public static string GetCorePrefix(string role, AppMsg.IndexCoreType coreType)
        {
            string prefix = IndexServerImpl.RoleInfo.GetStandaloneCorePrefix(role) ?? string.Empty;
            GlobalInitializer.getLogger().DebugLvl("SearchUtils:GetCorePrefix", 5, "Core prefix of role [{0}] for core type [{1}] is [{2}]", role, coreType, prefix);
            return prefix;
        }

        // The SharePoint search provider that serves the client.
        public static CIServer GetSharepointInformation(int clientId)
        {
            return CIServerImpl.getCIServers(returnAllIndexServers: true)?.FirstOrDefault(s => s.clientId == clientId && s.type == SearchProvider.SPP);
        }

        #endregion

        #region Users, domains and security

        // Splits "DOMAIN\user" (down-level name) or "user@domain"; a bare name gives an empty domain.
        public static DomainUser GetDomainUser(string domainUser)
        {
            DomainUser result = new DomainUser { UserName = domainUser?.Trim() ?? string.Empty, DomainName = string.Empty };
            int slash = result.UserName.IndexOf('\\');
            int at = result.UserName.LastIndexOf('@');
            if (slash > 0)
            {
                result.DomainName = result.UserName.Substring(0, slash);
                result.UserName = result.UserName.Substring(slash + 1);
                result.DownLevelName = true;
            }
            else if (at > 0)
            {
                result.DomainName = result.UserName.Substring(at + 1);
                result.UserName = result.UserName.Substring(0, at);
            }
            return result;
        }

        public static bool ValidateDomainUserCombo(DomainUser domainUser)
        {
            return domainUser != null && !string.IsNullOrWhiteSpace(domainUser.DomainName) && !string.IsNullOrWhiteSpace(domainUser.UserName);
        }

        public static bool ValidateDomainInfo(DomainInfo domain)
        {
            return domain != null && !string.IsNullOrWhiteSpace(domain.domainName) && !string.IsNullOrWhiteSpace(domain.hostName);
        }

        public static DomainInfo GetDomainItem(List<DomainInfo> domains, string domainName)
        {
            return domains?.FirstOrDefault(d => string.Equals(d.domainName, domainName, StringComparison.OrdinalIgnoreCase));
        }

        // The directory whose provider row holds the id in the given column (the provider id when NONE).
        public static DomainInfo GetDomainItem(int providerId, dmSecurity.Columns_GetProviders column)
        {
            string idColumn = (column == dmSecurity.Columns_GetProviders.NONE ? dmSecurity.Columns_GetProviders.PROVIDER_ID : column).ToString();
            DataRow provider = WebUtilities.GetProviders()?.Rows.Cast<DataRow>().FirstOrDefault(row => row[idColumn].ToString() == providerId.ToString());
            return provider == null ? null : WebUtilities.GetDomainItem(provider[dmSecurity.Columns_GetProviders.PROVIDER_NAME.ToString()].ToString());
        }

        // The directories (domains) configured as providers.
        internal static List<DomainInfo> GetDomains()
        {
            return WebUtilities.GetDomainInfoList(WebUtilities.GetProviders(false), false, false);
        }

        // An authenticator signed in to the domain's directory with its service account and pointed at the user; null when the directory refuses.
        internal static Authenticator AuthenticateUser(string userAlias, DomainInfo domain)
        {
            Authenticator security = new Authenticator();
            security.ADServerName = domain.hostName;
            if (!security.AuthenticateAgainstAD(domain.serviceUserName, dmConf.GetDecryptedPassword(domain.servicePassword), domain.domainName, domain.secureLDAP, 0, ""))
            {
                security.Dispose();
                GlobalInitializer.getLogger().DebugLvl("SearchUtils:AuthenticateUser", 1, "Directory of domain [{0}] refused the service account", domain.domainName);
                return null;
            }
            security.SearchUserName = userAlias;
            return security;
        }

        // AuthenticateUser for a "DOMAIN\user" or "user@domain" name; null when no configured directory knows the domain or it refuses.
        internal static Authenticator AuthenticateDomainUser(string domainUserName)
        {
            DomainUser domainUser = GetDomainUser(domainUserName);
            DomainInfo domain = ValidateDomainUserCombo(domainUser) ? GetDomainItem(GetDomains(), domainUser.DomainName) : null;
            return ValidateDomainInfo(domain) ? AuthenticateUser(domainUser.UserName, domain) : null;
        }

        // The user's directory GUID and those of its groups, separated by semicolons; when the directory cannot be read, the user's
        // GUID and its groups' GUIDs as the management server holds them (the GUID given when it holds no such user).
        public static string GetUserAndGroupGUIDS(string userName, string userGuid)
        {
            using (Authenticator security = AuthenticateDomainUser(string.IsNullOrEmpty(userName) ? dmSecurity.getUserName(userGuid) : userName))
            {
                string guids = security?.ADUserAndGroupGUIDs;
                string guid = string.IsNullOrEmpty(userGuid) ? dmSecurity.getUserGuid(userName) : userGuid;
                return !string.IsNullOrEmpty(guids) ? guids : string.IsNullOrEmpty(guid) ? userGuid
                    : string.Join(";", new[] { guid }.Concat(WebUtilities.GetUserGroups(guid).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
            }
        }

        // 1 when mailboxes delegated to a user's groups are searched for the user too.
        public static int GetUserGroupMailboxDelegationSetting()
        {
            return (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("nUserGroupMailboxDelegation", 0);
        }

        // Whether well-known SIDs (Everyone, Authenticated Users, ...) are left out of file security filters.
        public static bool isExcludeWellKnownSIDS()
        {
            return dmConf.GetWebSearchServerRegistrySettingAsNumber("nExcludeWellKnownSIDs", 0) != 0;
        }

        // Replaces the caller-supplied user information with the user's stored information.
        public static void ReplaceSearchUserInfo(CVSearchReq req)
        {
            if (req?.userInformation == null || (string.IsNullOrEmpty(req.userInformation.userGuid) && string.IsNullOrEmpty(req.userInformation.userName)))
            {
                return;
            }
            UserInfo stored = _Login.GetUserInfoObject(req.userInformation.userName ?? string.Empty, req.userInformation.userGuid ?? string.Empty);
            if (stored != null)
            {
                req.userInformation = stored;
            }
        }

        // The subclients the signed-in user may browse, by client and app type.
        public static UserGalaxySecurityInfo GetGalaxySecurityObject(CheckCredentialReq loginReq, bool isEndUserRequest, CVGalaxySecurityGroup searchFilter, bool isRetry)
        {
            string userName = string.IsNullOrEmpty(loginReq.domain) || loginReq.isCommCellLogin ? loginReq.username : loginReq.domain + "\\" + loginReq.username;
            int userId = dmSecurity.getUserIdFromUserName(userName);
            GlobalInitializer.getLogger().DebugLvl("SearchUtils:GetGalaxySecurityObject", 4, "Galaxy security of user [{0}] ({1}), end-user request [{2}], retry [{3}]", userName, userId, isEndUserRequest, isRetry);
            HashSet<int> clients = isRetry && searchFilter?.clients?.Count > 0 ? new HashSet<int>(searchFilter.clients.Select(c => c.clientId)) : null;
            return LoadGalaxySecurity(userId, clients);
        }

        private static UserGalaxySecurityInfo LoadGalaxySecurity(int userId, HashSet<int> clients)
        {
            UserGalaxySecurityInfo info = new UserGalaxySecurityInfo();
            if (userId <= 0)
            {
                return info;
            }
            List<List<GenericEntity>> associations = new dmSecurity().GetUserAssociationsForPermission(dmSecurity.getUserGuidFromUserId(userId), userId,
                (int)EntityType.CVEntitySubclient, (int)CvPredefinedPermissions.CV_PERMISSION_BROWSE, (int)PermissionState.CV_PERMISSION_ALLOWED);
            dmClient clientDb = new dmClient();
            foreach (GenericEntity entity in associations?.SelectMany(a => a) ?? Enumerable.Empty<GenericEntity>())
            {
                if (entity.subclientId > 0 && (clients == null || clients.Contains(entity.clientId)))
                {
                    info.AddAppTypeAndSubClient(entity.clientId, clientDb.GetAppTypeForSubClient(entity.subclientId), entity.subclientId, false);
                }
            }
            return info;
        }

        // The request user's galaxy security as a filter group: every permitted client with its app types.
        private static CVGalaxySecurityGroup ToGalaxySecurityGroup(CVSearchReq req, HashSet<int> clients)
        {
            string userGuid = req?.userInformation?.userGuid;
            if (string.IsNullOrEmpty(userGuid))
            {
                return null;
            }
            UserGalaxySecurityInfo info = LoadGalaxySecurity(dmSecurity.getUserIdFromUserGuid(userGuid), clients);
            return new CVGalaxySecurityGroup
            {
                ccn = req.advSearchGrp?.galaxyFilter?.FirstOrDefault()?.ccn ?? 0,
                clients = info.ClientToAppTypeMap.Select(c => new CVGalaxySecurityClient
                {
                    clientId = c.Key,
                    appTypeGroups = c.Value.Select(a => a.ToString()).ToList()
                }).ToList()
            };
        }

        public static CVGalaxySecurityGroup evaluateCaseGalaxySecurity(CVSearchReq req)
        {
            return ToGalaxySecurityGroup(req, null);
        }

        // Only the requested clients that have a file-level analytics server take part.
        public static CVGalaxySecurityGroup evaluateFLAGalaxySecurity(CVSearchReq req)
        {
            List<int> requested = req?.advSearchGrp?.galaxyFilter?.FirstOrDefault()?.clients?.Select(c => c.clientId).ToList() ?? new List<int>();
            HashSet<int> withServer = new HashSet<int>(CIServerImpl.getAllFLAServers(requested)?.Select(s => s.clientId) ?? Enumerable.Empty<int>());
            return ToGalaxySecurityGroup(req, new HashSet<int>(requested.Where(withServer.Contains)));
        }

        #endregion

        #region Previews

        public static bool IsCompressedPreview(string previewPath)
        {
            return !string.IsNullOrEmpty(previewPath) && string.Equals(Path.GetExtension(previewPath), COMPRESSED_PREVIEW_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        // Zips the folder's files into "itemGuid.zip" beside the folder; the tuple tells success and the zip's path.
        public static Tuple<bool, string> CompressPreview(string folderPath, string itemGuid)
        {
            string zipPath = Path.Combine(Path.GetDirectoryName(folderPath.TrimEnd('\\', '/')) ?? folderPath, itemGuid + COMPRESSED_PREVIEW_EXTENSION);
            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                ZipFile.CreateFromDirectory(folderPath, zipPath);
                return Tuple.Create(true, zipPath);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("SearchUtils:CompressPreview", ex);
                return Tuple.Create(false, string.Empty);
            }
        }

        // Replaces the preview folder by its zip, named after the document.
        public static void AddFolderToCompress(string folderPath, string documentId)
        {
            if (CompressPreview(folderPath, documentId).Item1)
            {
                Directory.Delete(folderPath, true);
            }
        }

        // The folder where the preview of the document in the given content mode is generated, created if missing.
        public static string ConstructPathToSavePreview(string documentId, PreviewContentMode mode)
        {
            string path = Path.Combine(dmConf.getRestoreFolderPath(), baseFolder, documentId, mode.ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        // Reads the named file from the zip, or its first HTML file when the name is empty or missing; the name read is handed back.
        public static string ReadFromZip(string zipPath, ref string fileToRead)
        {
            string wanted = fileToRead;
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                ZipArchiveEntry entry = (string.IsNullOrEmpty(wanted) ? null : archive.Entries.FirstOrDefault(e => string.Equals(e.Name, wanted, StringComparison.OrdinalIgnoreCase)))
                    ?? archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".html", StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                {
                    return string.Empty;
                }
                fileToRead = entry.Name;
                using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // Finds the file, or a zip holding the folder, anywhere under the preview folder.
        public static bool TryGetPreviewPath(string previewFolder, string fileName, out string previewPath)
        {
            previewPath = null;
            if (!Directory.Exists(previewFolder))
            {
                return false;
            }
            previewPath = Directory.EnumerateFiles(previewFolder, fileName, SearchOption.AllDirectories).FirstOrDefault()
                ?? Directory.EnumerateFiles(previewFolder, "*" + COMPRESSED_PREVIEW_EXTENSION, SearchOption.AllDirectories).FirstOrDefault();
            return previewPath != null;
        }

        // The preview kept on the preview share of the subclient and owner, zipped or plain.
        public static string GetPreviewContent(string previewPath, int appId, string owner)
        {
            string fullPath = Path.Combine(CVPreviewPath.GetPreviewPathObject(appId, owner).BasePreviewPath, previewPath.TrimStart('\\'));
            string fileToRead = string.Empty;
            return IsCompressedPreview(fullPath) ? ReadFromZip(fullPath, ref fileToRead) : CVFile.ReadAllText(fullPath);
        }

        // Asks the content preview service to extract the preview (and search text when asked) of the restored item into the request's output folder.
        public static PreviewResponse invokePreviewService(PreviewRequest req)
        {
            return PostToPreviewService(dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.home), req);
        }

        // Asks the preview service to analyse the item (redaction, entities); a failed call is repeated up to the preview retry count.
        public static PreviewResponse invokePreviewServiceViaDoAnalysis(PreviewRequest req, int attempt = 0)
        {
            string url = dmConf.GetContentPreviewServiceURL(ExtractorServiceCallMode.home).Replace(PREVIEW_SERVICE_GENERATE, PREVIEW_SERVICE_ANALYSE);
            PreviewResponse resp = PostToPreviewService(url, req);
            return resp.Success || attempt + 1 >= dmConf.getRetryCountForPreview() ? resp : invokePreviewServiceViaDoAnalysis(req, attempt + 1);
        }

        private static PreviewResponse PostToPreviewService(string url, PreviewRequest req)
        {
            HttpUtil.HttpResp httpResp = HttpUtil.HttpPostString(new HttpUtil.HttpReq
            {
                inputUrl = url,
                contentType = "application/json",
                bodyData = JsonConvert.SerializeObject(req),
                logReq = false,
                logResp = false
            });
            if (httpResp.statusCode != System.Net.HttpStatusCode.OK || string.IsNullOrWhiteSpace(httpResp.responseString))
            {
                GlobalInitializer.getLogger().DebugLvl("SearchUtils:PostToPreviewService", 1, "Preview service [{0}] failed for document [{1}]: {2} {3}",
                    url, req.documentId, httpResp.statusCode, httpResp.exceptionStr);
                return new PreviewResponse { Success = false };
            }
            return JsonConvert.DeserializeObject<PreviewResponse>(httpResp.responseString);
        }

        #endregion

        #region Result items

        // The items of the request, each carrying the metadata kept beside the index: the tags of the review set (container) they belong to.
        public DM2ContentIndexingDataContract.GResultItems GetDataContractResultItemsMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req, bool ignoreSync = false)
        {
            DM2ContentIndexingDataContract.GResultItems output = req?.input ?? new DM2ContentIndexingDataContract.GResultItems();
            if (req?.currentContainer != null && output.resultItem?.Count > 0)
            {
                new SolrTagging(req.currentContainer).getSolrTagsMetaData(req, output);
            }
            GlobalInitializer.getLogger().DebugLvl("SearchUtils:GetDataContractResultItemsMetaData", 5, "Metadata of [{0}] items, sync ignored [{1}]", output.resultItem?.Count ?? 0, ignoreSync);
            return output;
        }

        #endregion
    }
}
