// Stand-in for the management server's clients and subclients tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    /// <summary>
    /// Answers client, subclient, property and index-server queries from rows of in-memory
    /// WebDbStore tables, each row a dictionary of strings, and converts fields with
    /// WebDbStore.Int, Str and List. Most lookups go through the private Client and Subclient
    /// helpers, which find a row by its id. Property setters and AppModifyIndexServerForCI write
    /// back through WebDbStore.Upsert and Update. All mailbox queries share UserMailboxSubclients,
    /// which keeps subclients with a mailbox type above 0, the requested active state, and an owner
    /// among the given GUIDs, matched without regard to case.
    /// </summary>
    public class dmClient
    {
        public enum UserClientFilterType
        {
            VIEW_ALL,
            CVX_EXCH_MBX
        }

        public enum Columns
        {
            CLIENT_ID,
            CLIENT_NAME,
            APPID,
            CLIENTID,
            COMMCELLNUMBER,
            BackupSetId,
            AppTypeId,
            ClientId,
            CommCellId,
            subclientGUID,
            CommCell_Number,
            Instance_Id,
            CLIENT_GUID = 32
        }

        public enum Columns_CloudSubClients
        {
            DataType,
            CloudId
        }

        private static Dictionary<string, string> Client(int clientId)
        {
            return WebDbStore.Find("client", "id", clientId);
        }

        private static Dictionary<string, string> Subclient(int subclientId)
        {
            return WebDbStore.Find("subclient", "id", subclientId);
        }

        private static int SubInt(int subclientId, string column)
        {
            return WebDbStore.Int(Subclient(subclientId), column);
        }

        public static string GetClientHostName(int clientId)
        {
            return WebDbStore.Str(Client(clientId), "hostName");
        }

        public string GetClientName(int clientId)
        {
            return WebDbStore.Str(Client(clientId), "name");
        }

        public string GetClientGUID(int clientId)
        {
            return WebDbStore.Str(Client(clientId), "guid");
        }

        public void GetClient(out string friendlyClientName, int clientId)
        {
            friendlyClientName = WebDbStore.Str(Client(clientId), "displayName") ?? GetClientName(clientId);
        }

        /// <summary>Completes a client's name and id from whichever of them is known.</summary>
        public bool GetClient(ref string clientName, ref int clientId)
        {
            Dictionary<string, string> client = clientId > 0 ? Client(clientId) : WebDbStore.Find("client", "name", clientName) ?? WebDbStore.Find("client", "hostName", clientName);
            if (client == null)
                return false;
            clientId = WebDbStore.Int(client, "id");
            clientName = WebDbStore.Str(client, "name");
            return true;
        }

        public void GetClientID(string clientName, ref int clientId)
        {
            GetClient(ref clientName, ref clientId);
        }

        public bool GetClientInfo(ref string clientHostname, ref int clientId, ref int port)
        {
            Dictionary<string, string> client = clientId > 0 ? Client(clientId) : WebDbStore.Find("client", "hostName", clientHostname);
            if (client == null)
                return false;
            clientId = WebDbStore.Int(client, "id");
            clientHostname = WebDbStore.Str(client, "hostName");
            port = WebDbStore.Int(client, "port");
            return true;
        }

        /// <summary>The commcell's number and the host name of its management server (the client named in CommServClientName).</summary>
        public bool GetCSInfo(ref int commCellNumber, ref string csHostName)
        {
            Dictionary<string, string> cs = WebDbStore.Find("client", "name", new dmGlobalParam().GetGlobalParam("CommServClientName"));
            if (cs == null)
                return false;
            commCellNumber = WebDbStore.Int(cs, "commCellNumber");
            csHostName = WebDbStore.Str(cs, "hostName");
            return true;
        }

        public bool GetOEMID(ref int oemId)
        {
            string value = new dmGlobalParam().GetGlobalParam("OEMID") as string;
            return value != null && int.TryParse(value, out oemId);
        }

        public DataTable GetAllClients()
        {
            DataTable t = WebDbStore.NewTable(Columns.CLIENT_ID.ToString(), typeof(int), Columns.CLIENT_NAME.ToString(), typeof(string), "id", typeof(int), "name", typeof(string), Columns.CLIENT_GUID.ToString(), typeof(string));
            foreach (Dictionary<string, string> c in WebDbStore.Select("client"))
                t.Rows.Add(WebDbStore.Int(c, "id"), WebDbStore.Str(c, "name"), WebDbStore.Int(c, "id"), WebDbStore.Str(c, "name"), WebDbStore.Str(c, "guid"));
            return t;
        }

        public DataTable GetAllClientsAndSubClients()
        {
            DataTable t = WebDbStore.NewTable(Columns.APPID.ToString(), typeof(int), Columns.CLIENTID.ToString(), typeof(int), Columns.COMMCELLNUMBER.ToString(), typeof(int));
            foreach (Dictionary<string, string> s in WebDbStore.Select("subclient"))
                t.Rows.Add(WebDbStore.Int(s, "id"), WebDbStore.Int(s, "clientId"), WebDbStore.Int(Client(WebDbStore.Int(s, "clientId")), "commCellNumber"));
            return t;
        }

        public DataTable getClientNameSuggestions(string name, int userId, int clientFilterType, int pageSize, int offset, bool exactMatch)
        {
            DataTable t = WebDbStore.NewTable("id", typeof(int), "name", typeof(string));
            foreach (Dictionary<string, string> c in WebDbStore.Select("client")
                .Where(c => exactMatch ? string.Equals(WebDbStore.Str(c, "name"), name, StringComparison.OrdinalIgnoreCase) : (WebDbStore.Str(c, "name") ?? string.Empty).IndexOf(name ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(c => new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, WebDbStore.Int(c, "id")))
                .OrderBy(c => WebDbStore.Str(c, "name")).Skip(offset).Take(pageSize))
                t.Rows.Add(WebDbStore.Int(c, "id"), WebDbStore.Str(c, "name"));
            return t;
        }

        public DataTable GetVersionOfClient(int clientId)
        {
            DataTable t = WebDbStore.NewTable("clientId", typeof(int), "version", typeof(string), "isWindows", typeof(bool));
            Dictionary<string, string> client = Client(clientId);
            if (client != null)
                t.Rows.Add(clientId, WebDbStore.Str(client, "version"), WebDbStore.Int(client, "isWindows") != 0);
            return t;
        }

        public string getClientTimeZoneName(int clientId)
        {
            return WebDbStore.Str(Client(clientId), "timeZone");
        }

        public string GetJobResultDirectory(int clientId)
        {
            return WebDbStore.Str(Client(clientId), "jobResultDirectory");
        }

        public bool IsNasClient(int clientId)
        {
            return WebDbStore.Int(Client(clientId), "isNas") != 0;
        }

        public bool IsNasOs(int osId)
        {
            return WebDbStore.Find("client", "osId", osId, "isNas", 1) != null;
        }

        public Tuple<int, bool> GetSimOsId(int clientId)
        {
            Dictionary<string, string> client = Client(clientId);
            return Tuple.Create(WebDbStore.Int(client, "osId"), WebDbStore.Int(client, "isWindows") != 0);
        }

        public bool IsPackageInstalled(int clientId, int packageId)
        {
            return WebDbStore.List(Client(clientId), "packages").Contains(packageId.ToString());
        }

        public int GetFSAgentAppType(int clientId)
        {
            return WebDbStore.Select("subclient", "clientId", clientId).Select(s => WebDbStore.Int(s, "appTypeId")).FirstOrDefault(a => a == 29 || a == 33);
        }

        /// <summary>The first client of the list that is an LDAP access node, or 0.</summary>
        public int GetValidLDAPAccessNode(List<int> clientIds)
        {
            return clientIds.FirstOrDefault(id => WebDbStore.Int(Client(id), "ldapAccessNode") != 0);
        }

        /// <summary>The clouds that index the client's data: those of its subclients.</summary>
        public List<int> GetLegacyCloudIds(int clientId)
        {
            return WebDbStore.Select("subclient", "clientId", clientId).Select(s => WebDbStore.Int(s, "cloudId")).Where(id => id > 0).Distinct().ToList();
        }

        public bool GetDm2CacheInfo(int clientId, out string folderName, out string netUsername, out string netPswd)
        {
            Dictionary<string, string> client = Client(clientId);
            folderName = WebDbStore.Str(client, "cacheFolder");
            netUsername = WebDbStore.Str(client, "cacheUser") ?? string.Empty;
            netPswd = WebDbStore.Str(client, "cachePassword") ?? string.Empty;
            return !string.IsNullOrEmpty(folderName);
        }

        public bool GetUserInfo(int clientId, int subclientId, out int emailClientId, out int emailUserId, out string userEmail)
        {
            Dictionary<string, string> owner = WebDbStore.Find("user", "userGuid", WebDbStore.List(Subclient(subclientId), "ownerGuids").FirstOrDefault());
            emailClientId = clientId;
            emailUserId = WebDbStore.Int(owner, "userId");
            userEmail = WebDbStore.Str(owner, "email");
            return owner != null;
        }

        public int GetAppTypeForSubClient(int subclientId)
        {
            return SubInt(subclientId, "appTypeId");
        }

        public int GetClientIdBySubclient(int subclientId, bool isSubClient)
        {
            return SubInt(subclientId, "clientId");
        }

        public int GetBackupSetIdForSubClient(int subclientId)
        {
            return SubInt(subclientId, "backupSetId");
        }

        public int GetBulkDeleteThreshold(int subclientId)
        {
            return SubInt(subclientId, "deleteThreshold");
        }

        public int GetSubClientIDByGUID(string subclientGuid)
        {
            return WebDbStore.IntValue("subclient", "id", "guid", subclientGuid);
        }

        public string GetSubClientNameById(int subclientId)
        {
            return WebDbStore.Str(Subclient(subclientId), "name");
        }

        public List<string> GetSubClientContentById(int subclientId, int contentType)
        {
            return WebDbStore.List(Subclient(subclientId), "content");
        }

        public string GetDelimiter(int subclientId)
        {
            return WebDbStore.Str(Subclient(subclientId), "delimiter") ?? "\\";
        }

        public bool GetCaseSensitivity(int subclientId)
        {
            return SubInt(subclientId, "caseSensitive") != 0;
        }

        public bool GetEnablePermissionCheck(int subclientId)
        {
            return SubInt(subclientId, "permissionCheck") != 0;
        }

        /// <summary>Whether the subclient exists and is not marked deleted.</summary>
        public bool IsSubclientValid(int subclientId)
        {
            return Subclient(subclientId) != null && SubInt(subclientId, "deleted") == 0;
        }

        public bool IsCaseMgrSubclient(int subclientId)
        {
            return SubInt(subclientId, "caseManager") != 0;
        }

        public bool IsExchangeNewAgent(int subclientId)
        {
            return SubInt(subclientId, "appTypeId") == 137;
        }

        public bool IsHealthCareObjectStore(int subclientId)
        {
            return SubInt(subclientId, "healthCare") != 0;
        }

        public bool IsJournalOrEml(int subclientId)
        {
            int mailboxType = SubInt(subclientId, "mailboxType");
            return mailboxType == 2 || mailboxType == 3;
        }

        public DM2WebLib.IndexingClientType GetIndexingClientType(int subclientId)
        {
            return (DM2WebLib.IndexingClientType)SubInt(subclientId, "indexingClientType");
        }

        public string GetCIPreviewLocDetails(int subclientId, string userGuid)
        {
            return WebDbStore.Str(Subclient(subclientId), "previewPath");
        }

        public List<int> GetSubclientIds(int appTypeId)
        {
            return WebDbStore.Select("subclient", "appTypeId", appTypeId).Select(s => WebDbStore.Int(s, "id")).ToList();
        }

        public List<int> GetSubclients(int indexServerClientId, int appTypeId)
        {
            return WebDbStore.Select("subclient", "appTypeId", appTypeId).Where(s => IndexServerClientOf(s) == indexServerClientId).Select(s => WebDbStore.Int(s, "id")).ToList();
        }

        private static int IndexServerClientOf(Dictionary<string, string> subclient)
        {
            return WebDbStore.IntValue("indexServer", "clientId", "cloudId", WebDbStore.Int(subclient, "cloudId"));
        }

        public Dictionary<int, string> GetSubclientGUIDs(List<int> subclientIds)
        {
            return subclientIds.Distinct().ToDictionary(id => id, id => WebDbStore.Str(Subclient(id), "guid"));
        }

        public Dictionary<int, string> GetBackupSetGUIDs(List<int> subclientIds)
        {
            return subclientIds.Distinct().ToDictionary(id => id, id => WebDbStore.Str(Subclient(id), "backupSetGuid"));
        }

        public Dictionary<int, int> GetSubclientsCloudId(List<int> subclientIds)
        {
            return subclientIds.Distinct().ToDictionary(id => id, id => SubInt(id, "cloudId"));
        }

        /// <summary>The latest prune time (seconds) of the subclients the user owns among those given.</summary>
        public long GetSubClientPruneDetails(List<int> subclientIds, string userGuid)
        {
            return subclientIds.Select(Subclient).Where(s => s != null && (string.IsNullOrEmpty(userGuid) || WebDbStore.List(s, "ownerGuids").Contains(userGuid)))
                .Select(s => (long)WebDbStore.Int(s, "pruneTime")).DefaultIfEmpty(0).Max();
        }

        public int GetBkpJobCycleStartTime(int subclientId, int toTime)
        {
            return WebDbStore.Select("job", "subclientId", subclientId).Select(j => WebDbStore.Int(j, "startTime")).Where(t => t <= toTime).DefaultIfEmpty(0).Max();
        }

        public int GetEdgeDriveSubClient(int userId)
        {
            string guid = dmSecurity.getUserGuidFromUserId(userId);
            return WebDbStore.Select("subclient", "appTypeId", 200).Where(s => WebDbStore.List(s, "ownerGuids").Contains(guid)).Select(s => WebDbStore.Int(s, "id")).FirstOrDefault();
        }

        private static List<int> UserMailboxSubclients(IEnumerable<string> userGuids, bool active)
        {
            HashSet<string> guids = new HashSet<string>(userGuids, StringComparer.OrdinalIgnoreCase);
            return WebDbStore.Select("subclient").Where(s => WebDbStore.Int(s, "mailboxType") > 0 && (WebDbStore.Int(s, "inactive") == 0) == active
                && WebDbStore.List(s, "ownerGuids").Any(guids.Contains)).Select(s => WebDbStore.Int(s, "id")).ToList();
        }

        public List<int> GetVirtualExchangeSubClientsForUser(string userGuid, DM2WebLib.SearchProviderSubType subType)
        {
            return UserMailboxSubclients(new[] { userGuid }, true);
        }

        public Dictionary<string, List<int>> GetVirtualExchangeSubClientsForUser(List<string> userGuids, DM2WebLib.SearchProviderSubType subType)
        {
            return userGuids.Distinct(StringComparer.OrdinalIgnoreCase).ToDictionary(g => g, g => UserMailboxSubclients(new[] { g }, true));
        }

        public List<int> GetInactiveVirtualExchangeSubclientForUser(string userGuid)
        {
            return UserMailboxSubclients(new[] { userGuid }, false);
        }

        public List<int> GetCoreIds(List<string> userGuids)
        {
            return UserMailboxSubclients(userGuids, true).Select(id => SubInt(id, "coreId")).Where(id => id > 0).Distinct().ToList();
        }

        public int GetExchangeCloudIdForEndUser(string userGuid)
        {
            return UserMailboxSubclients(new[] { userGuid }, true).Select(id => SubInt(id, "cloudId")).FirstOrDefault();
        }

        public List<int> GetExchangeBackupSetTypes(int cloudId)
        {
            return WebDbStore.Select("subclient", "cloudId", cloudId).Select(s => WebDbStore.Int(s, "mailboxType")).Where(t => t > 0).Distinct().ToList();
        }

        public string GetExchangeUserGUID(string userSearchValue)
        {
            Dictionary<string, string> user = WebDbStore.Find("user", "email", userSearchValue) ?? WebDbStore.Find("user", "userName", userSearchValue);
            return WebDbStore.Str(user, "userGuid");
        }

        public string getClientPropertyValue(int clientId, string propertyName)
        {
            return WebDbStore.Value("clientProp", "value", "clientId", clientId, "name", propertyName);
        }

        public void SetClientProperty(int clientId, string propertyName, string value)
        {
            WebDbStore.Upsert("clientProp", new object[] { "clientId", clientId, "name", propertyName }, "value", value);
        }

        public string getClientGroupPropertyValue(int clientGroupId, string propertyName)
        {
            return WebDbStore.Value("clientGroupProp", "value", "clientGroupId", clientGroupId, "name", propertyName);
        }

        public bool SetClientGroupProperty(int clientGroupId, string propertyName, string value)
        {
            return WebDbStore.Upsert("clientGroupProp", new object[] { "clientGroupId", clientGroupId, "name", propertyName }, "value", value) > 0;
        }

        public string GetSubclientPropertyValue(int subclientId, string propertyName)
        {
            return WebDbStore.Value("subclientProp", "value", "subclientId", subclientId, "name", propertyName);
        }

        public string GetAttributeValueFromAPP_PlanProp(int planId, string propertyName)
        {
            return WebDbStore.Value("planProp", "value", "planId", planId, "name", propertyName);
        }

        /// <summary>The plan's properties of the given names that it has, by name.</summary>
        public Dictionary<string, string> GetAttributeValueFromAPP_PlanProp(int planId, List<string> propertyNames)
        {
            return WebDbStore.Select("planProp", "planId", planId).Where(p => propertyNames.Contains(WebDbStore.Str(p, "name")))
                .GroupBy(p => WebDbStore.Str(p, "name")).ToDictionary(g => g.Key, g => WebDbStore.Str(g.First(), "value"));
        }

        public string getInstancePropertyValue(int instanceId, string propertyName)
        {
            return WebDbStore.Value("instanceProp", "value", "instanceId", instanceId, "name", propertyName);
        }

        public bool SetInstanceProperty(int instanceId, string propertyName, string value, int propertyType, int readWriteStatus)
        {
            return WebDbStore.Upsert("instanceProp", new object[] { "instanceId", instanceId, "name", propertyName }, "value", value, "type", propertyType, "rwStatus", readWriteStatus) > 0;
        }

        public string GetSharepointServiceAccount(int backupSetId)
        {
            return WebDbStore.Value("backupSetProp", "value", "backupSetId", backupSetId, "name", "Sharepoint Service Account");
        }

        public string GetIndexServerForArchGroup(string archGroupName)
        {
            return WebDbStore.Value("archGroup", "indexServer", "name", archGroupName);
        }

        public bool IsEdgeAuditNotificationFeaturedDisbled()
        {
            return new dmGlobalParam().GetGlobalParamAsBoolean("DisableEdgeAuditNotification", false);
        }

        /// <summary>The virtual-server clients among the given ones (those with a virtual-server subclient, app type 106).</summary>
        public List<DM2ContentIndexingMsg.CVGalaxySecurityClient> GetVSAFilteredClients(List<int> vsaClients)
        {
            return vsaClients.Where(id => WebDbStore.Select("subclient", "clientId", id).Any(s => WebDbStore.Int(s, "appTypeId") == 106))
                .Select(id => new DM2ContentIndexingMsg.CVGalaxySecurityClient { clientId = id, clientName = WebDbStore.Str(Client(id), "name") }).ToList();
        }

        public IdaMsg.MailboxType? GetVirtualExchangeMailBoxType(int subclientId)
        {
            Dictionary<string, string> sc = Subclient(subclientId);
            return sc == null || WebDbStore.Str(sc, "mailboxType") == null ? (IdaMsg.MailboxType?)null : (IdaMsg.MailboxType)WebDbStore.Int(sc, "mailboxType");
        }

        /// <summary>The e-discovery tasks the request names (its task, else the user's).</summary>
        public WebReportMsg.CommcellProfileResp PerformGetCommCellProfileData(WebReportMsg.GetCommcellProfileReq req)
        {
            int taskId;
            int.TryParse(CommServ.XMLHandler.First(System.Xml.Linq.XElement.Parse(WebDbStore.ToXml(req)), "taskId"), out taskId);
            WebReportMsg.CommcellProfileResp resp = new WebReportMsg.CommcellProfileResp();
            DbHelper.CopyFrom(sea.dbEdiscovery.ProfileTasks(taskId, req.userId, req.prop), resp);
            return resp;
        }

        /// <summary>The subclient as an entity (null when there is none), and the commcell number of its client.</summary>
        public CvEntitiesMsg.SubClientEntity getSubClientDetails(int subclientId, ref int commCellId)
        {
            Dictionary<string, string> sc = Subclient(subclientId);
            if (sc == null)
                return null;
            commCellId = WebDbStore.Int(Client(WebDbStore.Int(sc, "clientId")), "commCellNumber");
            return new CvEntitiesMsg.SubClientEntity
            {
                subclientId = subclientId, subclientName = WebDbStore.Str(sc, "name"), clientId = WebDbStore.Int(sc, "clientId"), clientName = GetClientName(WebDbStore.Int(sc, "clientId")),
                applicationId = WebDbStore.Int(sc, "appTypeId"), backupsetId = WebDbStore.Int(sc, "backupSetId"), instanceId = WebDbStore.Int(sc, "instanceId")
            };
        }

        /// <summary>The retention information stored for the subclient (retentionInfo rows: subclientId, xml of the response), or null.</summary>
        public AppMsg.GetIdxRetentionInfoResp GetIdxRetentionInfo(AppMsg.IdxRetentionReq req)
        {
            string xml = WebDbStore.Value("retentionInfo", "xml", "subclientId", req.subclientId);
            if (xml == null)
                return null;
            AppMsg.GetIdxRetentionInfoResp resp = new AppMsg.GetIdxRetentionInfoResp();
            DbHelper.CopyFrom(xml, resp);
            return resp;
        }

        public List<int> GetStoragePolicyIdListForSubClientIdList(List<int> subclientIds)
        {
            return subclientIds.Select(id => SubInt(id, "storagePolicyId")).Where(id => id > 0).Distinct().ToList();
        }

        /// <summary>For each multi-node datasource, the shard URLs (host:port/solr/core, no scheme) of its member datasources on their clouds' index servers.</summary>
        public Dictionary<int, List<string>> GetShardUrlsForMultinodeDatasources(HashSet<int> multiNodeDataSourceIds)
        {
            return multiNodeDataSourceIds.ToDictionary(id => id, id => WebDbStore.Select("datasource", "multinode_ds_id", id)
                .SelectMany(ds => WebDbStore.Select("indexServer", "cloudId", WebDbStore.Str(ds, "cloud_id"))
                    .Select(s => WebDbStore.Str(s, "hostName") + ":" + WebDbStore.Str(s, "port") + "/solr/" + (WebDbStore.Str(ds, "actual_core_name") ?? WebDbStore.Str(ds, "core_name")))).Distinct().ToList());
        }

        /// <summary>The subclients under the request's entities (clients, backup sets or subclients), only backed-up ones when asked.</summary>
        public AppMsg.GetEntityHierarchyResponse GetClientHierarchy(AppMsg.GetEntityHierarchyRequest req)
        {
            List<CvEntitiesMsg.GenericEntity> under = req.association?.entity ?? new List<CvEntitiesMsg.GenericEntity>();
            return new AppMsg.GetEntityHierarchyResponse
            {
                entity = WebDbStore.Select("subclient").Where(s => under.Any(e => (e.subclientId > 0 && e.subclientId == WebDbStore.Int(s, "id"))
                        || (e.subclientId == 0 && e.backupsetId > 0 && e.backupsetId == WebDbStore.Int(s, "backupSetId"))
                        || (e.subclientId == 0 && e.backupsetId == 0 && e.clientId > 0 && e.clientId == WebDbStore.Int(s, "clientId")))
                    && (!req.withBackup || WebDbStore.Int(s, "backupTime") > 0))
                    .Select(s => new CvEntitiesMsg.GenericEntity { subclientId = WebDbStore.Int(s, "id"), clientId = WebDbStore.Int(s, "clientId"), backupsetId = WebDbStore.Int(s, "backupSetId"), instanceId = WebDbStore.Int(s, "instanceId"), applicationId = WebDbStore.Int(s, "appTypeId") }).ToList()
            };
        }

        /// <summary>Points the subclients of the request at the index server (their indexServerClientId); true when all exist.</summary>
        public bool AppModifyIndexServerForCI(IndexingMsg.ModifyIndexServerForCIReq req)
        {
            IndexingMsg.ModifyIndexServerReq modify = req.modifyIndexServerReq;
            return (modify.entityIdList ?? new List<int>()).Select(id => WebDbStore.Update("subclient", new object[] { "id", id }, "indexServerClientId", modify.idxServerClientId,
                "indexEngineType", modify.engineType.ToString()) > 0).ToList().All(ok => ok);
        }

        /// <summary>The backup set's Office 365 properties (backupSetProp rows) by name.</summary>
        public Dictionary<string, string> GetOffice365Credential(int backupSetId)
        {
            return WebDbStore.Select("backupSetProp", "backupSetId", backupSetId).ToDictionary(p => WebDbStore.Str(p, "name"), p => WebDbStore.Str(p, "value"));
        }

        /// <summary>The subclient (by id, else GUID) with its backup set, client, instance, app type, commcell, data type and cloud, as one row; null when there is none.</summary>
        public DataRow GetPreviewSecFieldsForSubClient(int subclientId, string subclientGuid, int cloudId)
        {
            Dictionary<string, string> sc = subclientId > 0 ? Subclient(subclientId) : WebDbStore.Find("subclient", "guid", subclientGuid);
            if (sc == null)
                return null;
            DataTable t = WebDbStore.NewTable(Columns.BackupSetId.ToString(), typeof(int), Columns.ClientId.ToString(), typeof(int), Columns.Instance_Id.ToString(), typeof(int),
                Columns.AppTypeId.ToString(), typeof(int), Columns.CommCellId.ToString(), typeof(int), Columns.CommCell_Number.ToString(), typeof(int), Columns.subclientGUID.ToString(), typeof(string),
                Columns_CloudSubClients.DataType.ToString(), typeof(int), Columns_CloudSubClients.CloudId.ToString(), typeof(int));
            int ccn = WebDbStore.Int(Client(WebDbStore.Int(sc, "clientId")), "commCellNumber");
            t.Rows.Add(WebDbStore.Int(sc, "backupSetId"), WebDbStore.Int(sc, "clientId"), WebDbStore.Int(sc, "instanceId"), WebDbStore.Int(sc, "appTypeId"), ccn, ccn, WebDbStore.Str(sc, "guid"), WebDbStore.Int(sc, "dataType"), WebDbStore.Int(sc, "cloudId"));
            return t.Rows[0];
        }

        /// <summary>The virtual machine the subclient protects (its vmName, vmGuid and vmInstanceType), or null.</summary>
        public CvEntitiesMsg.VMDetails GetVMDetails(int subclientId)
        {
            Dictionary<string, string> sc = Subclient(subclientId);
            return sc == null ? null : new CvEntitiesMsg.VMDetails { vmName = WebDbStore.Str(sc, "vmName"), vmGuid = WebDbStore.Str(sc, "vmGuid"), vmInstanceType = WebDbStore.Int(sc, "vmInstanceType") };
        }

        /// <summary>The vendor of a virtualization instance type (vsInstanceType rows: instanceType, vendor).</summary>
        public static CommonMsg.VSVendor GetVSVendorFromInstanceType(int instanceType)
        {
            return (CommonMsg.VSVendor)WebDbStore.IntValue("vsInstanceType", "vendor", "instanceType", instanceType);
        }

        /// <summary>The users and groups associated with the entity (see dmSecurity.GetSecurityAssociationForEntities).</summary>
        public AppMsg.SecurityAssociationForEntityList GetSecurityAssociationForEntity(int userId, int entityType, int entityId)
        {
            AppMsg.GetSecurityAssociationRequest req = new AppMsg.GetSecurityAssociationRequest
            {
                entityAssociated = new AppMsg.Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { entityType = entityType, entityId = entityId } } }
            };
            return new dmSecurity().GetSecurityAssociationForEntities(userId, req).securityAssociations.FirstOrDefault()?.securityAssociations;
        }

        /// <summary>The Azure apps of the client (client property "Azure Apps": app ids separated by ';'), as SharePoint Office 365 properties.</summary>
        public AppMsg.SPOffice365BackupSetProp GetSharepointAzureProperties(int clientId)
        {
            return new AppMsg.SPOffice365BackupSetProp
            {
                azureAppList = WebDbStore.List(WebDbStore.Find("clientProp", "clientId", clientId, "name", "Azure Apps"), "value").Select(id => new AppMsg.NameValueMap { name = "appId", value = id }).ToList()
            };
        }
    
        /// <summary>The properties of the associated clients: for a cloud's pseudo client, the cloud with its index server nodes.</summary>
        public AppMsg.GetClientPropertiesResponse GetClientProperties(AppMsg.GetClientPropertiesRequest req)
        {
            AppMsg.GetClientPropertiesResponse resp = new AppMsg.GetClientPropertiesResponse { errors = new List<AppMsg.GenericEntityResponse>(), clientProperties = new List<AppMsg.ClientProperties>() };
            foreach (CvEntitiesMsg.GenericEntity client in req.association.entity)
            {
                if (Client(client.clientId) == null)
                {
                    resp.errors.Add(new AppMsg.GenericEntityResponse { errorCode = 1, errorString = "No client with id " + client.clientId, entity = client });
                    continue;
                }
                Dictionary<string, string> cloud = WebDbStore.Find("cloud", "pseudoClientId", client.clientId);
                AppMsg.CloudInfo cloudInfo = cloud == null ? null : new AppMsg.CloudInfo
                {
                    cloudInfoEntity = new CvEntitiesMsg.SearchCloudEntity { cloudId = WebDbStore.Int(cloud, "cloudId"), cloudName = WebDbStore.Str(cloud, "name"), cloudDisplayName = WebDbStore.Str(cloud, "displayName") },
                    cloudNodes = WebDbStore.Select("indexServer", "cloudId", WebDbStore.Int(cloud, "cloudId")).Select(n => new AppMsg.CloudNodeInfo
                    {
                        nodeClientEntity = new CvEntitiesMsg.ClientEntity { clientId = WebDbStore.Int(n, "clientId"), clientName = WebDbStore.Str(n, "clientName") },
                        status = (AppMsg.OperationStatus)Enum.Parse(typeof(AppMsg.OperationStatus), WebDbStore.Str(n, "status") ?? AppMsg.OperationStatus.COMPLETED.ToString())
                    }).ToList()
                };
                resp.clientProperties.Add(new AppMsg.ClientProperties
                {
                    pseudoClientInfo = new AppMsg.PseudoClientsInfo { distributedClusterInstanceProperties = new AppMsg.DistributedClusterInstance { clusterConfig = new AppMsg.DistributedClusterConfig { cloudInfo = cloudInfo } } }
                });
            }
            return resp;
        }
    }
}
