// Stand-in for the management server's data-source tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbDatasourceHandler
    {
        public enum ESEDataSourceJobInfo
        {
            DATASOURCE,
            NUM_ADDED,
            NUM_FAILED,
            ERROR_MSG,
            ERROR_CODE,
            END_TIME,
            JOB_STATUS,
            JOB_ID,
            START_TIME
        }

        public enum ESEGetDataSourcesAsTable
        {
            error_code,
            errLogMessage,
            ci_id,
            ci_name,
            CoreId,
            cloud_id,
            ClientId,
            ci_attribute,
            core_attribute,
            core_name,
            actual_core_name,
            subclient_type,
            Permission_SetIds,
            multinode_ds_id,
            displayName
        }

        public enum ESEDataSourceType
        {
            DATASOURCE_TYPE_ID,
            DATASOURCE_TYPE_GUID,
            ATTRIBUTE,
            STATUS,
            DATASOURCE_TYPE_NAME,
            PARENT_DATASOURCE_TYPE_GUID,
            PARENT_DATASOURCE_TYPE_NAME
        }

        public enum ESEConnectionProperty
        {
            connectionId,
            connectionName,
            machineName,
            username,
            password,
            domain,
            port,
            url,
            attribute,
            createTime,
            modifiedTime
        }

        // A datasource row carries the columns of ESEGetDataSourcesAsTable (ci_id is its id, subclient_type its type name, dsTypeId the type number); its properties are datasourceProp rows.
        private static Dictionary<string, string> Datasource(int datasourceId)
        {
            return WebDbStore.Find("datasource", "ci_id", datasourceId);
        }

        private static int DsInt(int datasourceId, string column)
        {
            return WebDbStore.Int(Datasource(datasourceId), column);
        }

        // Permission 1 is view; a capability asked for (DCubeCapability: EDIT 202, DELETE 203) is its own permission id.
        private static bool CanSee(int userId, Dictionary<string, string> ds, int permission = 1)
        {
            return userId <= 0 || new dmSecurity().CheckPermissionOnEntity(userId, permission, 132, WebDbStore.Int(ds, "ci_id"));
        }

        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.EnumTable(typeof(ESEGetDataSourcesAsTable), rows, ESEGetDataSourcesAsTable.subclient_type, typeof(string));
        }

        public DataTable GetDataSourceInfo(int datasourceId, int userId)
        {
            return Table(WebDbStore.Select("datasource", "ci_id", datasourceId).Where(ds => CanSee(userId, ds)));
        }

        // Type FS (the callers' default) and SEDST_ANY_SERVER ask for every type.
        public DataTable GetBasicDSInfo(int userId, int datasourceId, int coreId, int type, int cloudId, int permissionType, bool retrieveOnlyIfHandlerExists)
        {
            type = type == (int)DM2ContentIndexingMsg.SEDSType.SEDS_NONE || type == (int)DM2ContentIndexingMsg.SEDSType.SEDST_ANY_SERVER ? 0 : type;
            return Table(WebDbStore.Select("datasource").Where(ds =>
                (datasourceId == 0 || WebDbStore.Int(ds, "ci_id") == datasourceId) && (coreId == 0 || WebDbStore.Int(ds, "CoreId") == coreId)
                && (type == 0 || type == (int)DM2ContentIndexingMsg.SEDSType.FS || type == (int)DM2ContentIndexingMsg.SEDSType.SEDST_ANY_SERVER || WebDbStore.Int(ds, "dsTypeId") == type) && (cloudId == 0 || WebDbStore.Int(ds, "cloud_id") == cloudId)
                && (!retrieveOnlyIfHandlerExists || WebDbStore.Find("searchView", "DataSourceId", WebDbStore.Int(ds, "ci_id")) != null)
                && CanSee(userId, ds, permissionType > 0 ? permissionType : 1)));
        }

        /// <summary>The datasource's cloud id and core id.</summary>
        public Tuple<int, int> GetCloudId(int datasourceId, int userId, bool checkPermission, int coreId)
        {
            Dictionary<string, string> ds = Datasource(datasourceId);
            return ds == null || (checkPermission && !CanSee(userId, ds)) ? Tuple.Create(0, 0) : Tuple.Create(WebDbStore.Int(ds, "cloud_id"), coreId > 0 ? coreId : WebDbStore.Int(ds, "CoreId"));
        }

        public Tuple<int, int> GetCloudId(int datasourceId, int userId, int coreId = 0)
        {
            return GetCloudId(datasourceId, userId, false, coreId);
        }

        public int GetCoreId(int datasourceId, int userId)
        {
            return DsInt(datasourceId, "CoreId");
        }

        public string GetDataSourceName(int datasourceId)
        {
            return WebDbStore.Str(Datasource(datasourceId), "ci_name");
        }

        public int GetDataSourceType(int datasourceId)
        {
            return DsInt(datasourceId, "dsTypeId");
        }

        public int GetDataSourceOwnerInfo(int datasourceId)
        {
            return DsInt(datasourceId, "ownerId");
        }

        public int GetDataSourceId(int cloudId, string coreName, int datasourceTypeId)
        {
            return WebDbStore.Int(WebDbStore.Find("datasource", "cloud_id", cloudId, "core_name", coreName, "dsTypeId", datasourceTypeId), "ci_id");
        }

        public int GetDataSourceByCloudId(int cloudId, string propertyName, string propertyValue)
        {
            return WebDbStore.Select("datasource", "cloud_id", cloudId).Select(ds => WebDbStore.Int(ds, "ci_id"))
                .FirstOrDefault(id => WebDbStore.Find("datasourceProp", "datasourceId", id, "name", propertyName, "value", propertyValue) != null);
        }

        public Dictionary<string, string> GetDatasourceProperty(int datasourceId, List<string> propertyNames)
        {
            Dictionary<string, string> props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Dictionary<string, string> p in WebDbStore.Select("datasourceProp", "datasourceId", datasourceId))
                if (propertyNames == null || propertyNames.Contains(WebDbStore.Str(p, "name"), StringComparer.OrdinalIgnoreCase))
                    props[WebDbStore.Str(p, "name")] = WebDbStore.Str(p, "value");
            return props;
        }

        /// <summary>Properties by datasource id, of one datasource or of a list, for one property name or a list of them.</summary>
        public Dictionary<int, Dictionary<string, string>> GetDataSourceProperties(int datasourceId, List<int> datasourceIds, string propertyName, List<string> propertyNames)
        {
            List<string> names = propertyName != null ? new List<string> { propertyName } : propertyNames;
            IEnumerable<int> ids = datasourceIds != null && datasourceIds.Count > 0 ? datasourceIds : new List<int> { datasourceId };
            return ids.Distinct().ToDictionary(id => id, id => GetDatasourceProperty(id, names));
        }

        /// <summary>Deletes the datasource with its properties and collection, or with no datasource id the orphan collection of the core.</summary>
        public void DeleteDataSource(int userId, int datasourceId, int coreId, bool forceDelete, ref int errCode, ref string errMessage)
        {
            if (datasourceId <= 0 && coreId > 0 && WebDbStore.Delete("collection", "coreId", coreId) > 0)
            {
                errCode = 0;
                errMessage = string.Empty;
                return;
            }
            Dictionary<string, string> ds = Datasource(datasourceId);
            if (ds == null || !CanSee(userId, ds))
            {
                errCode = 9402;
                errMessage = "Datasource " + datasourceId + " not found";
                return;
            }
            WebDbStore.Delete("datasource", "ci_id", datasourceId);
            WebDbStore.Delete("datasourceProp", "datasourceId", datasourceId);
            WebDbStore.Delete("collection", "datasourceId", datasourceId);
            errCode = 0;
            errMessage = string.Empty;
        }

        public List<int> GetEdiscoveryDatasources(int userId, string projectId)
        {
            return WebDbStore.Select("datasource", "projectId", projectId).Where(ds => CanSee(userId, ds)).Select(ds => WebDbStore.Int(ds, "ci_id")).ToList();
        }

        public string getEdiscoveryProjNameFromDatasource(int datasourceId, out int dbResult)
        {
            string project = WebDbStore.Value("project", "name", "id", WebDbStore.Str(Datasource(datasourceId), "projectId"));
            dbResult = project == null ? 1 : 0;
            return project;
        }

        public List<int> GetCIJobListForDatasource(int datasourceId)
        {
            return WebDbStore.Select("job", "datasourceId", datasourceId).Select(j => WebDbStore.Int(j, "id")).ToList();
        }

        public List<int> GetJobIdFromAdminJobStats(int subclientId)
        {
            return WebDbStore.Select("job", "subclientId", subclientId).Select(j => WebDbStore.Int(j, "id")).ToList();
        }

        public List<int> GetReportHandlers(int reportId)
        {
            return WebDbStore.Select("searchView", "ReferenceId", reportId).Select(v => WebDbStore.Int(v, "SearchViewId")).ToList();
        }

        /// <summary>The subclients of the list that belong to a content-indexed datasource of one of the given types.</summary>
        public List<int> CheckCIedSubclients(List<int> subclientIds, List<int> datasourceTypes)
        {
            return subclientIds.Where(sc => WebDbStore.Select("datasourceProp", "name", "subclientid", "value", sc)
                .Any(p => datasourceTypes.Contains(DsInt(WebDbStore.Int(p, "datasourceId"), "dsTypeId")))).ToList();
        }

        public DataTable GetDataSourceTypes()
        {
            return WebDbStore.EnumTable(typeof(ESEDataSourceType), WebDbStore.Select("datasourceType"));
        }

        public DataTable GetDataSourceOnlineCrawlJobInfo(List<int> datasourceIds, int jobId, int limit, int category)
        {
            return WebDbStore.EnumTable(typeof(ESEDataSourceJobInfo), WebDbStore.Select("job").Where(j => datasourceIds.Contains(WebDbStore.Int(j, "DATASOURCE")) && (jobId == 0 || WebDbStore.Int(j, "JOB_ID") == jobId))
                .OrderByDescending(j => WebDbStore.Int(j, "JOB_ID")).Take(limit > 0 ? limit : int.MaxValue), ESEDataSourceJobInfo.DATASOURCE, typeof(int), ESEDataSourceJobInfo.START_TIME, typeof(long),
                ESEDataSourceJobInfo.END_TIME, typeof(long), ESEDataSourceJobInfo.NUM_ADDED, typeof(long), ESEDataSourceJobInfo.NUM_FAILED, typeof(long), ESEDataSourceJobInfo.ERROR_CODE, typeof(string), ESEDataSourceJobInfo.JOB_STATUS, typeof(string));
        }

        /// <summary>The user's connection, or all of the user's connections for id 0.</summary>
        public DataTable GetConnectionProperties(int userId, int connectionId)
        {
            return WebDbStore.EnumTable(typeof(ESEConnectionProperty), WebDbStore.Select("connection", "ownerId", userId).Where(c => connectionId == 0 || WebDbStore.Int(c, "connectionId") == connectionId), ESEConnectionProperty.createTime, typeof(DateTime), ESEConnectionProperty.modifiedTime, typeof(DateTime));
        }

        /// <summary>The application credentials of the account type (applicationDetails rows: accountType, appId, appSecret).</summary>
        public DataTable GetApplicationDetails(int accountType)
        {
            return WebDbStore.Typed("applicationDetails", new[] { "appId", "appSecret" }, WebDbStore.Select("applicationDetails", "accountType", accountType), false);
        }

        public int UpdateSchedule(int datasourceId, int repeatUnits, bool isActive, int hour, int minutes, int day, ref int code, ref string errorMsg)
        {
            int rows = WebDbStore.Upsert("datasourceSchedule", new object[] { "datasourceId", datasourceId }, "repeatUnits", repeatUnits, "isActive", isActive ? 1 : 0, "hour", hour, "minutes", minutes, "day", day);
            code = 0;
            errorMsg = string.Empty;
            return rows;
        }

        public DM2ContentIndexingMsg.GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int cloudId, int clientId, bool includeDeleted, bool basicInfo, bool includeProperties)
        {
            return GetDataSources(userId, datasourceId, coreId, cloudId, clientId, includeDeleted, 0, 0, basicInfo, includeProperties);
        }

        /// <summary>Adds the datasource (no id) or updates it (its attribute, and its name and type where given), with its properties; returns its id.</summary>
        public int UpdateDataSource(DM2ContentIndexingMsg.SEDataSource dataSource, int userId, int coreId, ref int errCode, ref string errMessage)
        {
            int id = dataSource.datasourceId;
            if (id > 0 && (Datasource(id) == null || !CanSee(userId, Datasource(id))))
            {
                errCode = 9402;
                errMessage = "Datasource " + id + " not found";
                return 0;
            }
            if (id <= 0)
            {
                id = WebDbStore.NewId("datasource", "ci_id");
                Dictionary<string, string> core = WebDbStore.Find("collection", "coreId", coreId);
                WebDbStore.Insert("datasource", "ci_id", id, "CoreId", coreId, "ownerId", userId, "core_name", WebDbStore.Str(core, "coreName"), "actual_core_name", WebDbStore.Str(core, "actualCoreName"),
                    "cloud_id", dataSource.cloudID > 0 ? dataSource.cloudID : WebDbStore.Int(core, "cloudId"), "ClientId", dataSource.clientId > 0 ? dataSource.clientId : WebDbStore.Int(core, "clientId"));
                WebDbStore.Update("collection", new object[] { "coreId", coreId }, "datasourceId", id);
                WebDbStore.Update("datasource", new object[] { "ci_id", id }, "Permission_SetIds", (int)com.pelvevel.biz.sea.PERMISSION.postData);
                WebDbStore.Insert("entity", "entityType", 132, "entityId", id, "creatorId", userId);
            }
            WebDbStore.Update("datasource", new object[] { "ci_id", id }, "ci_attribute", dataSource.attribute);
            if (dataSource.datasourceName != null)
                WebDbStore.Update("datasource", new object[] { "ci_id", id }, "ci_name", dataSource.datasourceName, "displayName", dataSource.datasourceName);
            if (dataSource.datasourceType != DM2ContentIndexingMsg.SEDSType.DsTypeNone)
                WebDbStore.Update("datasource", new object[] { "ci_id", id }, "subclient_type", dataSource.datasourceType.ToString(), "dsTypeId", (int)dataSource.datasourceType);
            foreach (DM2ContentIndexingMsg.SEProperty p in dataSource.properties ?? new List<DM2ContentIndexingMsg.SEProperty>())
            {
                WebDbStore.Upsert("datasourceProp", new object[] { "datasourceId", id, "name", p.propertyName }, "value", p.propertyValue);
                if (string.Equals(p.propertyName, "multinodefederatedid", StringComparison.OrdinalIgnoreCase))
                    WebDbStore.Update("datasource", new object[] { "ci_id", id }, "multinode_ds_id", p.propertyValue);
            }
            errCode = 0;
            errMessage = string.Empty;
            return id;
        }

        /// <summary>The user's datasources (one, or those of a core, or all) grouped by their collection.</summary>
        public DM2ContentIndexingMsg.GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int cloudId, int clientId, bool includeDeleted, int datasourceType, int permissionId, bool basicInfo, bool includeProperties)
        {
            return Collections(WebDbStore.Select("datasource").Where(ds => (datasourceId == 0 || WebDbStore.Int(ds, "ci_id") == datasourceId)
                && (coreId == 0 || WebDbStore.Int(ds, "CoreId") == coreId) && (cloudId == 0 || WebDbStore.Int(ds, "cloud_id") == cloudId)
                && (datasourceType == 0 || WebDbStore.Int(ds, "dsTypeId") == datasourceType) && CanSee(userId, ds)).ToList());
        }

        /// <summary>The user's datasources of the type (any when 0) and of the id list (comma-separated, any when empty); only those with a handler where asked, federated ones left out where asked.</summary>
        public DM2ContentIndexingMsg.GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int datasourceType, int summary, int cloudId, int clientId, bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch, string datasourceIds)
        {
            HashSet<string> ids = new HashSet<string>((datasourceIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()));
            return Collections(GetBasicDSInfo(userId, datasourceId, coreId, datasourceType, cloudId, 0, retrieveOnlyIfHandlerExists).Rows.Cast<DataRow>()
                .Select(r => Datasource(Convert.ToInt32(r[ESEGetDataSourcesAsTable.ci_id.ToString()])))
                .Where(ds => (ids.Count == 0 || ids.Contains(WebDbStore.Str(ds, "ci_id"))) && (clientId == 0 || WebDbStore.Int(ds, "ClientId") == clientId)
                    && !(ignoreFedSearch && WebDbStore.Int(ds, "dsTypeId") == (int)DM2ContentIndexingMsg.SEDSType.SEDS_FEDERATED)).ToList());
        }

        private static DM2ContentIndexingMsg.GetCollectionsResp Collections(List<Dictionary<string, string>> sources)
        {
            return new DM2ContentIndexingMsg.GetCollectionsResp
            {
                collections = sources.GroupBy(ds => WebDbStore.Int(ds, "CoreId")).Select(g => new DM2ContentIndexingMsg.SECollectionInfo
                {
                    coreId = g.Key, cloudId = WebDbStore.Int(g.First(), "cloud_id"), clientId = WebDbStore.Int(g.First(), "ClientId"), attribute = WebDbStore.Int(g.First(), "core_attribute"),
                    coreName = WebDbStore.Str(g.First(), "core_name"), computedCoreName = WebDbStore.Str(g.First(), "actual_core_name"),
                    datasources = g.Select(ds => new DM2ContentIndexingMsg.SEDataSource
                    {
                        datasourceId = WebDbStore.Int(ds, "ci_id"), datasourceName = WebDbStore.Str(ds, "ci_name"), datasourceType = (DM2ContentIndexingMsg.SEDSType)WebDbStore.Int(ds, "dsTypeId"), displayName = WebDbStore.Str(ds, "displayName"),
                        coreId = g.Key, cloudID = WebDbStore.Int(ds, "cloud_id"), clientId = WebDbStore.Int(ds, "ClientId"), attribute = WebDbStore.Int(ds, "ci_attribute"), actualCoreName = WebDbStore.Str(ds, "actual_core_name"),
                        properties = new dbDatasourceHandler().GetDatasourceProperty(WebDbStore.Int(ds, "ci_id"), null).Select(p => new DM2ContentIndexingMsg.SEProperty { propertyName = p.Key, propertyValue = p.Value }).ToList()
                    }).ToList()
                }).ToList()
            };
        }

        /// <summary>Sets the properties of the datasource; returns 0, or 9402 when there is no such datasource.</summary>
        public int UpdateDSExternalProperty(DM2ContentIndexingMsg.SEDataSource dataSource, int userId, ref string errMessage)
        {
            if (Datasource(dataSource.datasourceId) == null || !CanSee(userId, Datasource(dataSource.datasourceId)))
            {
                errMessage = "Datasource " + dataSource.datasourceId + " not found";
                return 9402;
            }
            foreach (DM2ContentIndexingMsg.SEProperty p in dataSource.properties ?? new List<DM2ContentIndexingMsg.SEProperty>())
                WebDbStore.Upsert("datasourceProp", new object[] { "datasourceId", dataSource.datasourceId, "name", p.propertyName }, "value", p.propertyValue);
            return 0;
        }

        /// <summary>Deletes every datasource of the cloud, with its properties and collections; none when the user can't see one of them.</summary>
        public DM2ContentIndexingMsg.Error DeleteCloudDataSource(int userId, int cloudId)
        {
            Dictionary<string, string> hidden = WebDbStore.Select("datasource", "cloud_id", cloudId).FirstOrDefault(ds => !CanSee(userId, ds));
            if (hidden != null)
                return new DM2ContentIndexingMsg.Error { errorCode = 9402, errLogMessage = "Datasource " + WebDbStore.Str(hidden, "ci_id") + " not found" };
            foreach (Dictionary<string, string> ds in WebDbStore.Select("datasource", "cloud_id", cloudId))
                WebDbStore.Delete("datasourceProp", "datasourceId", WebDbStore.Str(ds, "ci_id"));
            WebDbStore.Delete("datasource", "cloud_id", cloudId);
            WebDbStore.Delete("collection", "cloudId", cloudId);
            return new DM2ContentIndexingMsg.Error { errorCode = 0, errLogMessage = string.Empty };
        }

        /// <summary>The user's datasources (all for user 0) with their last synced status (columns of DatasourceStatusSync's ESEGetStatsInfoDataSources: DataSourceId ... StatusInfo, the statusinfo property).</summary>
        public DataTable GetStatusInfoForUserDataSources(int userId)
        {
            return WebDbStore.Typed("ESEGetStatsInfoDataSources", new[] { "DataSourceId", "DataSourceName", "DataSourceType", "CloudID", "ClientID", "ActualCoreName", "AppName", "StatusInfo", "MultinodeDSId" },
                WebDbStore.Select("datasource").Where(ds => WebDbStore.Int(ds, "ownerId") == userId || CanSee(userId, ds)).Select(ds => new Dictionary<string, string>
                {
                    ["DataSourceId"] = WebDbStore.Str(ds, "ci_id"), ["DataSourceName"] = WebDbStore.Str(ds, "ci_name"), ["DataSourceType"] = WebDbStore.Str(ds, "subclient_type"),
                    ["CloudID"] = WebDbStore.Str(ds, "cloud_id"), ["ClientID"] = WebDbStore.Str(ds, "ClientId"), ["ActualCoreName"] = WebDbStore.Str(ds, "actual_core_name"),
                    ["StatusInfo"] = WebDbStore.Value("datasourceProp", "value", "datasourceId", WebDbStore.Str(ds, "ci_id"), "name", "statusinfo"), ["MultinodeDSId"] = WebDbStore.Str(ds, "multinode_ds_id")
                }), false, "DataSourceId", typeof(int), "CloudID", typeof(int), "ClientID", typeof(int), "MultinodeDSId", typeof(int));
        }

        public class DSPropertyInfo
        {
            public string PropertyName;
        }

        /// <summary>The property names registered for the datasource type (datasourceTypeProperty rows: type, name).</summary>
        public List<DSPropertyInfo> GetDataSourceTypePropertyNames(string datasourceType)
        {
            return WebDbStore.Select("datasourceTypeProperty", "type", datasourceType).Select(p => new DSPropertyInfo { PropertyName = WebDbStore.Str(p, "name") }).ToList();
        }

        /// <summary>The federated multi-node datasource of the cloud for the source types (the cloud's datasource marked with its own id, with those sourcetype and subsourcetype properties), or 0.</summary>
        public int GetMultinodeFederatedDataSourceId(int cloudId, DM2ContentIndexingMsg.CloudSourceType sourceType, DM2ContentIndexingMsg.CloudSubSourceType subSourceType, ref int err, ref string errMessage)
        {
            err = 0;
            errMessage = string.Empty;
            return WebDbStore.Select("datasource", "cloud_id", cloudId).Select(ds => WebDbStore.Int(ds, "ci_id")).FirstOrDefault(id => DsInt(id, "multinode_ds_id") == id
                && WebDbStore.Find("datasourceProp", "datasourceId", id, "name", "sourcetype", "value", sourceType) != null && WebDbStore.Find("datasourceProp", "datasourceId", id, "name", "subsourcetype", "value", subSourceType) != null);
        }

        /// <summary>Adds the connection (no id) or updates the user's own (connection rows: ESEConnectionProperty columns, ownerId); returns its id.</summary>
        public int UpdateConnectionProperties(DM2ContentIndexingMsg.SEConnectionProperty connection, int userId, ref int errVal, ref string errMsg)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int id = connection.connectionId;
            if (id > 0 && WebDbStore.Find("connection", "connectionId", id, "ownerId", userId) == null)
            {
                errVal = 9403;
                errMsg = "Connection " + id + " not found";
                return 0;
            }
            if (id <= 0)
            {
                id = WebDbStore.NewId("connection", "connectionId");
                WebDbStore.Insert("connection", "connectionId", id, "createTime", now, "ownerId", userId);
            }
            WebDbStore.Update("connection", new object[] { "connectionId", id }, "connectionName", connection.connectionName, "domain", connection.domain, "machineName", connection.machineName,
                "username", connection.username, "password", connection.password, "port", connection.port, "url", connection.url, "attribute", connection.attribute, "modifiedTime", now);
            errVal = 0;
            errMsg = string.Empty;
            return id;
        }

        /// <summary>The entity (entityDetails rows: entityId, entityType, enabled, xml; the entity rows are the creators of entities), or null when there is none or it is disabled and not asked for.</summary>
        public DM2ContentIndexingMsg.EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled, int entityType = 0)
        {
            Dictionary<string, string> e = WebDbStore.Find("entityDetails", "entityId", entityId);
            return e == null || (!getDisabled && WebDbStore.Int(e, "enabled") == 0) || (entityType != 0 && WebDbStore.Int(e, "entityType") != entityType) ? null : new DM2ContentIndexingMsg.EntityDetailsResp();
        }

        /// <summary>Stores (operation 1 add, 2 update) or removes (3) the entity's details; returns the rows touched.</summary>
        public int UpdateEntityById(int userId, int entityId, DM2ContentIndexingMsg.EntityDetails entityDetails, int operationType, ref int errorCode, ref string errorMsg)
        {
            errorCode = 0;
            errorMsg = string.Empty;
            if (operationType == 3)
                return WebDbStore.Delete("entityDetails", "entityId", entityId);
            return WebDbStore.Upsert("entityDetails", new object[] { "entityId", entityId }, "enabled", 1, "modifiedBy", userId, "xml", WebDbStore.ToXml(entityDetails));
        }

        public DM2ContentIndexingMsg.EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            return new DM2ContentIndexingMsg.EntitiesBySensitivity();
        }

        /// <summary>The datasource's search view (handler) of that name.</summary>
        public DM2ContentIndexingMsg.SESearchViewGenericResp GetHandlerByHandlerName(int userId, int datasourceId, string handlerName)
        {
            return new DM2ContentIndexingMsg.SESearchViewGenericResp
            {
                searchViewList = WebDbStore.Select("searchView", "DataSourceId", datasourceId, "SearchViewName", handlerName).Select(v => new DM2ContentIndexingMsg.SESearchView
                {
                    searchViewId = WebDbStore.Int(v, "SearchViewId"), searchViewName = WebDbStore.Str(v, "SearchViewName"), dataSourceId = datasourceId, dataSourceName = WebDbStore.Str(v, "DataSourceName"),
                    ownerUserId = WebDbStore.Int(v, "OwnerUserId"), ownerType = WebDbStore.Int(v, "OwnerType"), status = WebDbStore.Int(v, "Status"), attribute = WebDbStore.Int(v, "Attribute"),
                    viewInfo = WebDbStore.Str(v, "ViewInfo"), referenceId = WebDbStore.Int(v, "ReferenceId"), modifiedByUserId = WebDbStore.Int(v, "ModifiedByUser"),
                    createUTCTime = WebDbStore.Int(v, "CreatedOn"), modifiedUTCTime = WebDbStore.Int(v, "ModifiedOn")
                }).ToList()
            };
        }

        /// <summary>The audit-log datasource of the request's client (else the commcell's), as a client datasource response with its core's update URL (the node's base URL + /solr/core/update); empty where there is none.</summary>
        public string GetAuditCoreUrl(int userId, string requestXml)
        {
            string clientId = CommServ.XMLHandler.First(System.Xml.Linq.XElement.Parse(requestXml), "clientId");
            List<Dictionary<string, string>> audit = WebDbStore.Select("datasource", "dsTypeId", (int)DM2ContentIndexingMsg.SEDSType.CSDS_AUDIT_LOGS);
            Dictionary<string, string> ds = audit.FirstOrDefault(d => WebDbStore.Str(d, "ClientId") == clientId) ?? audit.FirstOrDefault();
            Dictionary<string, string> node = ds == null ? null : WebDbStore.Find("indexServer", "cloudId", WebDbStore.Str(ds, "cloud_id"));
            if (node == null)
                return string.Empty;
            return WebDbStore.ToXml(new DM2ContentIndexingMsg.GetClientDataSourceResp
            {
                auditServerInfo = new DM2ContentIndexingMsg.AuditServerInfo
                {
                    auditCoreName = WebDbStore.Str(ds, "core_name"), auditURL = WebDbStore.Str(node, "url") + "/solr/" + (WebDbStore.Str(ds, "actual_core_name") ?? WebDbStore.Str(ds, "core_name")) + "/update", cloudId = WebDbStore.Int(ds, "cloud_id"),
                    client = new CvEntitiesMsg.ClientEntity { clientId = WebDbStore.Int(node, "clientId") }
                }
            });
        }

        /// <summary>Answers the caller's query from the stand-in's tables (dbSql), as a reader.</summary>
        public CvSqlDataReader BuildSqlDataReaderForQuery(string dbConnectionString, string query)
        {
            return Read(dbConnectionString, query, CommandType.Text, null);
        }

        /// <summary>Answers the stored procedure with the parameters (a name may carry its '@'), as BuildSqlDataReaderForQuery.</summary>
        public CvSqlDataReader BuildSqlDataReaderForProcedure(string dbConnectionString, string procedure, Dictionary<string, object> parameters)
        {
            return Read(dbConnectionString, procedure, CommandType.StoredProcedure, parameters);
        }

        private static CvSqlDataReader Read(string dbConnectionString, string commandText, CommandType type, Dictionary<string, object> parameters)
        {
            return new CvSqlDataReader(dbSql.Run(commandText, type, parameters).CreateDataReader());
        }
    }
}
