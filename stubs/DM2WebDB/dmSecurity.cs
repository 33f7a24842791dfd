// Stand-in for the management server's users, groups and security tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSecurity : dmInterface.IdmSecurity
    {
        public enum OutColumns_GetUserNameFromGUID
        {
            Id,
            UserName,
            EntityType
        }

        public enum Columns_GetProviders
        {
            NONE,
            PROVIDER_NAME,
            PROVIDER_ID
        }

        public enum OutColumns_GetUserInfoFromDNName
        {
            USER_NAME,
            USER_GUID,
            DOMAIN
        }

        private static Dictionary<string, string> User(int userId)
        {
            return WebDbStore.Find("user", "userId", userId);
        }

        private static Dictionary<string, string> UserByGuid(string userGuid)
        {
            return WebDbStore.Find("user", "userGuid", userGuid);
        }

        public static dmInterface.IdmSecurity instance()
        {
            return new dmSecurity();
        }

        /// <summary>Completes a user's id, GUID and name from whichever of them is known.</summary>
        public static bool GetUserInfo(ref int userId, ref string userGuid, ref string userName)
        {
            Dictionary<string, string> user = userId > 0 ? User(userId)
                : !string.IsNullOrEmpty(userGuid) ? UserByGuid(userGuid)
                : WebDbStore.Find("user", "userName", userName);
            if (user == null)
                return false;
            userId = WebDbStore.Int(user, "userId");
            userGuid = WebDbStore.Str(user, "userGuid");
            userName = WebDbStore.Str(user, "userName");
            return true;
        }

        public static Tuple<string, string, string> GetUserInfoFromUserId(int userId)
        {
            Dictionary<string, string> user = User(userId);
            return user == null ? null : Tuple.Create(WebDbStore.Str(user, "userName"), WebDbStore.Str(user, "displayName"), WebDbStore.Str(user, "email"));
        }

        public static string getUserGuidFromUserId(int userId)
        {
            return WebDbStore.Str(User(userId), "userGuid");
        }

        public static string getUserNameFromUserId(int userId)
        {
            return WebDbStore.Str(User(userId), "userName");
        }

        public static string GetUserEmailFromUserId(int userId)
        {
            return WebDbStore.Str(User(userId), "email");
        }

        public static string GetUserDisplayNameFromUserId(int userId)
        {
            Dictionary<string, string> user = User(userId);
            return WebDbStore.Str(user, "displayName") ?? WebDbStore.Str(user, "userName");
        }

        public static int getUserIdFromUserGuid(string userGuid)
        {
            return WebDbStore.Int(UserByGuid(userGuid), "userId");
        }

        public static int getUserIdFromUserName(string userName)
        {
            return WebDbStore.IntValue("user", "userId", "userName", userName);
        }

        public static string getUserGuid(string userName)
        {
            return WebDbStore.Value("user", "userGuid", "userName", userName);
        }

        public static string getUserName(string userGuid)
        {
            return WebDbStore.Str(UserByGuid(userGuid), "userName");
        }

        public static string GetCanonicalName(string userGuid)
        {
            Dictionary<string, string> user = UserByGuid(userGuid);
            return WebDbStore.Str(user, "canonicalName") ?? WebDbStore.Str(user, "userName");
        }

        public static bool getAdminUserId(ref int adminUserId)
        {
            return getAdminUserId(out adminUserId, 0);
        }

        /// <summary>The id of the first user of the group (the master group when 0).</summary>
        public static bool getAdminUserId(out int adminUserId, int groupId = 0)
        {
            string group = (groupId > 0 ? groupId : new dmSecurity().GetMasterGroupID()).ToString();
            Dictionary<string, string> admin = WebDbStore.Select("user").FirstOrDefault(u => WebDbStore.List(u, "groupIds").Contains(group));
            adminUserId = WebDbStore.Int(admin, "userId");
            return admin != null;
        }

        public static int GetPublicSharingUserId()
        {
            return getUserIdFromUserName(readGlobalParam("PublicSharingUser"));
        }

        public static string GetCommServerGuid()
        {
            return readGlobalParam("CommServGUID");
        }

        public static string readGlobalParam(string keyName)
        {
            return new dmGlobalParam().GetGlobalParam(keyName) as string;
        }

        public static int GetCloudIdForArchFile(long aFileId)
        {
            return WebDbStore.IntValue("archiveFile", "cloudId", "id", aFileId);
        }

        public static void ConfigureUserSID(int userId, string sid)
        {
            WebDbStore.Update("user", new object[] { "userId", userId }, "sid", sid);
        }

        public static void UpdateObjectID(int userId, string objectID)
        {
            WebDbStore.Update("user", new object[] { "userId", userId }, "objectId", objectID);
        }

        public static bool doesSAMLAppBelongToACompany(string samlAppKey)
        {
            return !string.IsNullOrEmpty(WebDbStore.Value("samlApp", "companyId", "appKey", samlAppKey));
        }

        public string getPropsOfTheSamlApp(string samlAppKey)
        {
            return WebDbStore.Value("samlApp", "props", "appKey", samlAppKey);
        }

        public bool checkAndGetLaptopUserGroupId(string samlAppKey, ref int userGroupId)
        {
            Dictionary<string, string> app = WebDbStore.Find("samlApp", "appKey", samlAppKey);
            userGroupId = WebDbStore.Int(app, "laptopUserGroupId");
            return userGroupId > 0;
        }

        public bool checkRedirectRuleEnabledOnSamlApp(string samlAppKey, string email, string username, ref bool isMappingToBeDone, ref int providerId, ref string providerNameFromSAMLApp, string companyNameFromSamlResponse)
        {
            Dictionary<string, string> app = WebDbStore.Find("samlApp", "appKey", samlAppKey);
            if (app == null || WebDbStore.Int(app, "redirectRule") == 0)
                return false;
            providerId = WebDbStore.Int(app, "providerId");
            providerNameFromSAMLApp = WebDbStore.Value("provider", "name", "id", providerId);
            isMappingToBeDone = !string.IsNullOrEmpty(companyNameFromSamlResponse) || WebDbStore.Find("user", "email", email) == null;
            return true;
        }

        public List<int> GetGroupIdsOfUser(int userId)
        {
            return WebDbStore.List(User(userId), "groupIds").Select(int.Parse).ToList();
        }

        /// <summary>The users the requesting user may discover in compliance search (all for the master group, else those sharing a group), with the capabilities of their groups.</summary>
        public DM2ContentIndexingDataContract.GetAllUserAndGroupListResp getDiscoveryComplianceUsersAndGroups(DM2ContentIndexingDataContract.GetAllUserAndGroupListReq req)
        {
            int requester = getUserIdFromUserGuid(req.user?.userGuid);
            List<int> groups = GetGroupIdsOfUser(requester);
            bool master = IsMaster(requester);
            return new DM2ContentIndexingDataContract.GetAllUserAndGroupListResp
            {
                shareUserAndGroupCapabilityList = new DM2ContentIndexingDataContract.ShareUserAndGroupCapabilityList
                {
                    userDetailsAndCapabilities = WebDbStore.Select("user").Where(u => master || WebDbStore.List(u, "groupIds").Select(int.Parse).Any(groups.Contains)).Select(u => new DM2ContentIndexingDataContract.UserDetailsAndCapabilities
                    {
                        userId = WebDbStore.Int(u, "userId"), userName = WebDbStore.Str(u, "userName"), userGuid = WebDbStore.Str(u, "userGuid"),
                        capabilities = WebDbStore.List(u, "groupIds").Aggregate(0L, (c, g) => c | (long)WebDbStore.IntValue("group", "containerCapability", "groupId", g))
                    }).ToList(),
                    externalGroupDetailsAndCapabilities = new List<DM2ContentIndexingDataContract.ExternalGroupDetailsAndCapabilities>()
                }
            };
        }

        public int GetMasterGroupID()
        {
            return WebDbStore.IntValue("group", "groupId", "groupName", "master");
        }

        public string GetCommCellGroupGuid(string groupName)
        {
            return WebDbStore.Value("group", "groupGuid", "groupName", groupName);
        }

        public int GetCommCellNumber()
        {
            int ccn;
            return int.TryParse(readGlobalParam("CommCellNumber"), out ccn) ? ccn : 0;
        }

        public bool GetProviderIdOfUser(int userId, ref int providerId)
        {
            Dictionary<string, string> user = User(userId);
            providerId = WebDbStore.Int(user, "providerId");
            return user != null;
        }

        public bool CanUserManageAnnotation(string userGuid)
        {
            int userId = getUserIdFromUserGuid(userGuid);
            return IsMaster(userId) || UserCapabilities(userId).Contains("ManageAnnotation");
        }

        private bool IsMaster(int userId)
        {
            return GetGroupIdsOfUser(userId).Contains(GetMasterGroupID());
        }

        private HashSet<string> UserCapabilities(int userId)
        {
            HashSet<string> caps = new HashSet<string>(WebDbStore.List(User(userId), "capabilities"), StringComparer.OrdinalIgnoreCase);
            foreach (int groupId in GetGroupIdsOfUser(userId))
                caps.UnionWith(WebDbStore.List(WebDbStore.Find("group", "groupId", groupId), "capabilities"));
            return caps;
        }

        /// <summary>True for the master group, the entity's creator, or an association of the user or a group granting the permission.</summary>
        public bool CheckPermissionOnEntity(int userId, int permissionId, object entityType, int entityId)
        {
            return CheckPermissionOnEntity(userId, new List<int> { permissionId }, entityType, entityId);
        }

        public bool CheckPermissionOnEntity(int userId, List<int> permissionIds, object entityType, int entityId)
        {
            if (userId <= 0)
                return false;
            if (IsMaster(userId) || GetCreatorForEntity(entityType, entityId) == userId)
                return true;
            List<int> groups = GetGroupIdsOfUser(userId);
            int type = Convert.ToInt32(entityType);
            return WebDbStore.Select("association", "entityType", type).Any(a =>
                (WebDbStore.Int(a, "entityId") == entityId || WebDbStore.Int(a, "entityId") == 0)
                && (WebDbStore.Int(a, "userId") == userId || groups.Contains(WebDbStore.Int(a, "groupId")))
                && permissionIds.Any(p => WebDbStore.List(a, "permissions").Contains(p.ToString())));
        }

        public int GetCreatorForEntity(object entityType, int entityId)
        {
            return WebDbStore.IntValue("entity", "creatorId", "entityType", Convert.ToInt32(entityType), "entityId", entityId);
        }

        public List<string> GetCanonicalNames(string canonicalName, bool includeGroups)
        {
            Dictionary<string, string> user = WebDbStore.Find("user", "canonicalName", canonicalName);
            List<string> names = new List<string> { canonicalName };
            if (includeGroups && user != null)
                names.AddRange(GetGroupIdsOfUser(WebDbStore.Int(user, "userId")).Select(g => WebDbStore.Value("group", "groupName", "groupId", g)));
            return names;
        }

        public List<string> getPrimarySMTPAddresses(string userGuid)
        {
            Dictionary<string, string> user = UserByGuid(userGuid);
            List<string> smtp = new List<string>();
            if (user == null)
                return smtp;
            smtp.Add(WebDbStore.Str(user, "email"));
            smtp.AddRange(GetGroupIdsOfUser(WebDbStore.Int(user, "userId")).Select(g => WebDbStore.Value("group", "email", "groupId", g)).Where(e => !string.IsNullOrEmpty(e)));
            return smtp;
        }

        public Dictionary<string, List<string>> GetSmtpToGuidsMapping(List<string> userSmtpList)
        {
            Dictionary<string, List<string>> map = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string smtp in userSmtpList.Distinct(StringComparer.OrdinalIgnoreCase))
                map[smtp] = WebDbStore.Select("user", "email", smtp).Select(u => WebDbStore.Str(u, "userGuid")).ToList();
            return map;
        }

        public string getGroupsForUserAndServiceType(string userGuid, ref int authType)
        {
            Dictionary<string, string> user = UserByGuid(userGuid);
            authType = WebDbStore.Int(user, "providerId") > 0 ? 2 : 1;
            return string.Join(",", WebDbStore.List(user, "groupIds").Select(g => WebDbStore.Value("group", "groupGuid", "groupId", g)));
        }

        public DataTable GetUserInfoFromDNName(string dnName)
        {
            DataTable t = WebDbStore.NewTable(OutColumns_GetUserInfoFromDNName.USER_NAME.ToString(), typeof(string), OutColumns_GetUserInfoFromDNName.USER_GUID.ToString(), typeof(string), OutColumns_GetUserInfoFromDNName.DOMAIN.ToString(), typeof(string));
            foreach (Dictionary<string, string> u in WebDbStore.Select("user", "dnName", dnName))
                t.Rows.Add(WebDbStore.Str(u, "userName"), WebDbStore.Str(u, "userGuid"), WebDbStore.Str(u, "domain"));
            return t;
        }

        /// <summary>Names of the users (and, when asked, groups) whose GUIDs are given, by GUID.</summary>
        public Dictionary<string, string> GetUserNames(Dictionary<string, int> userGuids, bool includeGroups)
        {
            return GetUserOrGroupNames(userGuids, includeGroups).Rows.Cast<DataRow>().ToDictionary(r => (string)r[0], r => (string)r[1]);
        }

        public DataTable GetUserOrGroupNames(Dictionary<string, int> userGuids, bool includeGroups)
        {
            DataTable t = WebDbStore.NewTable(OutColumns_GetUserNameFromGUID.Id.ToString(), typeof(string), OutColumns_GetUserNameFromGUID.UserName.ToString(), typeof(string), OutColumns_GetUserNameFromGUID.EntityType.ToString(), typeof(int));
            foreach (string guid in userGuids.Keys)
            {
                Dictionary<string, string> user = UserByGuid(guid);
                Dictionary<string, string> group = includeGroups && user == null ? WebDbStore.Find("group", "groupGuid", guid) : null;
                if (user != null)
                    t.Rows.Add(guid, WebDbStore.Str(user, "userName"), 13);
                else if (group != null)
                    t.Rows.Add(guid, WebDbStore.Str(group, "groupName"), 15);
            }
            return t;
        }

        public bool updateUserCredential(int userId, bool isValid)
        {
            return WebDbStore.Update("user", new object[] { "userId", userId }, "credentialValid", isValid ? 1 : 0) > 0;
        }

        public DataTable getAllFLAServersList(List<int> clientIdList)
        {
            return dmFastServer.ServersTable(dmFastServer.Servers().Where(s => clientIdList.Count == 0 || clientIdList.Contains(WebDbStore.Int(s, "clientId"))));
        }

        public DataTable GetSuggestion(string name, int offset, int pageSize)
        {
            DataTable t = WebDbStore.NewTable("name", typeof(string));
            foreach (string n in WebDbStore.Select("user").Select(u => WebDbStore.Str(u, "userName")).Concat(WebDbStore.Select("group").Select(g => WebDbStore.Str(g, "groupName")))
                .Where(n => n != null && n.StartsWith(name ?? string.Empty, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n).Skip(offset).Take(pageSize))
                t.Rows.Add(n);
            return t;
        }

        public DataRow[] GetProvider(string domainName)
        {
            return ProviderTable(WebDbStore.Select("provider", "name", domainName)).Select();
        }

        /// <summary>The directory providers (rows of the provider table: id, name, serviceType, userName, password, host).</summary>
        public DataTable GetProviders()
        {
            return ProviderTable(WebDbStore.Select("provider"));
        }

        private static DataTable ProviderTable(List<Dictionary<string, string>> rows)
        {
            DataTable t = WebDbStore.ToTable("provider", rows.Select(r => new Dictionary<string, string>(r, StringComparer.OrdinalIgnoreCase)
                { [Columns_GetProviders.PROVIDER_ID.ToString()] = WebDbStore.Str(r, "id"), [Columns_GetProviders.PROVIDER_NAME.ToString()] = WebDbStore.Str(r, "name") }),
                Columns_GetProviders.PROVIDER_ID.ToString(), Columns_GetProviders.PROVIDER_NAME.ToString(), "serviceType", "userName", "password", "host");
            return t;
        }

        /// <summary>The user whose credentials browse with (global param MasterBrowseUser, else the first user of the master group).</summary>
        public DM2ContentIndexingDataContract.UserInfo GetMasterUserCredentialForBrowse()
        {
            int userId = getUserIdFromUserName(readGlobalParam("MasterBrowseUser"));
            if (userId == 0)
                getAdminUserId(ref userId);
            return new DM2ContentIndexingDataContract.UserInfo { userGuid = getUserGuidFromUserId(userId), userName = getUserNameFromUserId(userId) };
        }

        /// <summary>The subclients of the client (all when 0) backed up in the time range; when filtering, only those the user (GUID or name) owns or that the mailbox name names.</summary>
        public DataTable getBrowseClientsContents(string userId, long fromTime, long toTime, int clientId, int serviceType, string mailboxOrNfsName, int needFiltering)
        {
            DataTable t = WebDbStore.NewTable(BrowseClientColumns.clientId.ToString(), typeof(int), BrowseClientColumns.instanceId.ToString(), typeof(int), BrowseClientColumns.backupsetId.ToString(), typeof(int),
                BrowseClientColumns.subClientId.ToString(), typeof(int), BrowseClientColumns.appTypeId.ToString(), typeof(int), BrowseClientColumns.contents.ToString(), typeof(string),
                BrowseClientColumns.clientName.ToString(), typeof(string), BrowseClientColumns.clientHostName.ToString(), typeof(string), BrowseClientColumns.MB_NFS_Guid.ToString(), typeof(string));
            string guid = UserByGuid(userId) != null ? userId : getUserGuid(userId);
            foreach (Dictionary<string, string> s in WebDbStore.Select("subclient").Where(s => (clientId == 0 || WebDbStore.Int(s, "clientId") == clientId)
                && (toTime == 0 || WebDbStore.Int(s, "backupTime") <= toTime) && WebDbStore.Int(s, "backupTime") >= fromTime
                && (needFiltering == 0 || WebDbStore.List(s, "ownerGuids").Contains(guid) || (!string.IsNullOrEmpty(mailboxOrNfsName) && WebDbStore.Str(s, "name") == mailboxOrNfsName))))
                t.Rows.Add(WebDbStore.Int(s, "clientId"), WebDbStore.Int(s, "instanceId"), WebDbStore.Int(s, "backupSetId"), WebDbStore.Int(s, "id"), WebDbStore.Int(s, "appTypeId"), string.Join(";", WebDbStore.List(s, "content")),
                    WebDbStore.Value("client", "name", "id", WebDbStore.Str(s, "clientId")), WebDbStore.Value("client", "hostName", "id", WebDbStore.Str(s, "clientId")), WebDbStore.Str(s, "guid"));
            return t;
        }

        /// <summary>The content-indexing path and client of the mailbox (or NSF file) the request names, of the user where given (mailboxIndex rows: nsfFileOrGUID, path, clientId, userGuid).</summary>
        public DM2ContentIndexingMsg.GetBrowseIndexingPathResp getBrowseIndexingPath(DM2ContentIndexingMsg.GetBrowseIndexingPathReq request, string userGuid = null)
        {
            Dictionary<string, string> m = WebDbStore.Select("mailboxIndex", "nsfFileOrGUID", request.nsfFileOrGUID)
                .FirstOrDefault(r => string.IsNullOrEmpty(userGuid) || string.Equals(WebDbStore.Str(r, "userGuid"), userGuid, StringComparison.OrdinalIgnoreCase));
            return m == null ? null : new DM2ContentIndexingMsg.GetBrowseIndexingPathResp { contentIndexingPath = WebDbStore.Str(m, "path"), ClientID = WebDbStore.Int(m, "clientId") };
        }

        /// <summary>The users and groups associated with each entity of the request, with the permissions granted (association rows).</summary>
        public AppMsg.GetSecurityAssociationResponse GetSecurityAssociationForEntities(int userId, AppMsg.GetSecurityAssociationRequest request)
        {
            AppMsg.GetSecurityAssociationResponse resp = new AppMsg.GetSecurityAssociationResponse { securityAssociations = new List<AppMsg.EntitySecurityAssociation>() };
            foreach (CvEntitiesMsg.GenericEntity entity in request.entityAssociated?.entity ?? new List<CvEntitiesMsg.GenericEntity>())
                resp.securityAssociations.Add(new AppMsg.EntitySecurityAssociation
                {
                    securityAssociations = new AppMsg.SecurityAssociationForEntityList
                    {
                        associations = WebDbStore.Select("association", "entityType", entity.entityType).Where(a => WebDbStore.Int(a, "entityId") == entity.entityId || WebDbStore.Int(a, "entityId") == 0)
                            .Select(a => new AppMsg.SecurityAssociationForEntity
                            {
                                userOrGroup = new List<CvEntitiesMsg.GenericEntity>
                                {
                                    new CvEntitiesMsg.GenericEntity { userId = WebDbStore.Int(a, "userId"), groupId = WebDbStore.Int(a, "groupId"),
                                        userName = WebDbStore.Value("user", "userName", "userId", WebDbStore.Int(a, "userId")) ?? WebDbStore.Value("group", "groupName", "groupId", WebDbStore.Int(a, "groupId")) }
                                },
                                properties = new AppMsg.SecurityAssociationProperties
                                {
                                    isAllowed = true,
                                    permissions = WebDbStore.List(a, "permissions").Select(p => new CvEntitiesMsg.PermissionEntity { permissionId = uint.Parse(p) }).ToList()
                                }
                            }).ToList()
                    }
                });
            return resp;
        }

        /// <summary>The math-analytics index servers (role "Math Analytics") of the clients (or clouds) listed.</summary>
        public DataTable getAllMathAnalyticsServersList(List<int> idList, DM2ContentIndexingMsg.SearchReqType reqType)
        {
            return dmFastServer.ServersTable(dmFastServer.Servers().Where(s => string.Equals(WebDbStore.Str(s, "role"), "Math Analytics", StringComparison.OrdinalIgnoreCase)
                && (idList.Count == 0 || idList.Contains(WebDbStore.Int(s, "clientId")) || idList.Contains(WebDbStore.Int(s, "cloudId")))));
        }

        /// <summary>The service type of the user's identity provider (provider rows: id, serviceType); NONE for local users.</summary>
        public ProviderServiceType GetProviderType(int userId)
        {
            return (ProviderServiceType)WebDbStore.IntValue("provider", "serviceType", "id", WebDbStore.Int(User(userId), "providerId"));
        }

        /// <summary>For each association of the user or the user's groups that grants the permission on entities of the type, the entities (all subclients for an association on every entity).</summary>
        public List<List<CvEntitiesMsg.GenericEntity>> GetUserAssociationsForPermission(string userGuid, int userId, int entityType, int permissionId, int permissionState)
        {
            int id = userId > 0 ? userId : getUserIdFromUserGuid(userGuid);
            List<int> groups = GetGroupIdsOfUser(id);
            return WebDbStore.Select("association", "entityType", entityType).Where(a => (WebDbStore.Int(a, "userId") == id || groups.Contains(WebDbStore.Int(a, "groupId")))
                    && WebDbStore.List(a, "permissions").Contains(permissionId.ToString()))
                .Select(a => (WebDbStore.Int(a, "entityId") == 0 ? WebDbStore.Select("subclient").Select(s => WebDbStore.Int(s, "id")) : new[] { WebDbStore.Int(a, "entityId") })
                    .Select(sc => new CvEntitiesMsg.GenericEntity { subclientId = sc, clientId = WebDbStore.IntValue("subclient", "clientId", "id", sc) }).ToList()).ToList();
        }

        /// <summary>The subclients (of the listed ones, or all) the user may search as administrator (a permission on the client) or as owner, and the virtual-machine clients the user administers.</summary>
        public DM2ContentIndexingMsg.SearchSubClientInfo GetSearchSubClientInfo(int userId, int entityType, string entityIdList)
        {
            HashSet<string> ids = new HashSet<string>((entityIdList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
            string guid = getUserGuidFromUserId(userId);
            List<Dictionary<string, string>> subclients = WebDbStore.Select("subclient").Where(s => ids.Count == 0 || ids.Contains(WebDbStore.Str(s, "id"))).ToList();
            List<Dictionary<string, string>> admin = subclients.Where(s => CheckPermissionOnEntity(userId, 1, 3, WebDbStore.Int(s, "clientId"))).ToList();
            return new DM2ContentIndexingMsg.SearchSubClientInfo
            {
                AdminSearchSubClients = admin.Select(s => WebDbStore.Str(s, "id")).ToList(),
                EndUserSearchSubClients = subclients.Where(s => WebDbStore.List(s, "ownerGuids").Contains(guid)).Select(s => WebDbStore.Str(s, "id")).ToList(),
                AdminSearchVmClients = admin.Where(s => WebDbStore.Int(s, "appTypeId") == 106).Select(s => WebDbStore.Str(s, "clientId")).Distinct().ToList()
            };
        }
    }
}
