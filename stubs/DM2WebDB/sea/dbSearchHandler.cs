// Stand-in for the management server's search views and handlers tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbSearchHandler
    {
        public enum SESearchViewStatusTypes
        {
            View,
            Search,
            Federated,
            Report,
            ManagedSearch,
            MultiHandlerSearch,
            DELETE,
            eNone,
            SEVIEWTYPE_DBSTATUS_DELETED_BY_USER,
            SearchViewDeleteionCompleted
        }

        public enum ESESearchView
        {
            DataSourceId,
            DataSourceName,
            DataSourceType,
            SearchViewId,
            OwnerUserId,
            ModifiedByUser,
            Status,
            Attribute,
            SearchViewName,
            ViewInfo,
            CreatedOn,
            ModifiedOn,
            ReferenceId,
            OwnerType
        }

        // A search view (handler) row carries the columns of ESESearchView; times are unix seconds.
        private static DataTable Views(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.EnumTable(typeof(ESESearchView), rows, ESESearchView.DataSourceType, typeof(string), ESESearchView.DataSourceName, typeof(string),
                ESESearchView.CreatedOn, typeof(DateTime), ESESearchView.ModifiedOn, typeof(DateTime), ESESearchView.ModifiedByUser, typeof(int));
        }

        // A managed search is a search, a multi-handler search a federated search, to every lookup but that of the view's own status type.
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string> { ["4"] = "1", ["5"] = "2" };

        private static IEnumerable<Dictionary<string, string>> Find(int userId, int datasourceId, int searchViewId, SESearchViewStatusTypes statusType, string searchViewIdValues, int permissionId)
        {
            HashSet<string> ids = new HashSet<string>((searchViewIdValues ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
            return WebDbStore.Select("searchView").Select(v => Kinds.TryGetValue(WebDbStore.Str(v, "Status") ?? "", out string kind) ? new Dictionary<string, string>(v, StringComparer.OrdinalIgnoreCase) { ["Status"] = kind } : v).Where(v => (datasourceId == 0 || WebDbStore.Int(v, "DataSourceId") == datasourceId)
                && (searchViewId == 0 || WebDbStore.Int(v, "SearchViewId") == searchViewId) && (ids.Count == 0 || ids.Contains(WebDbStore.Str(v, "SearchViewId")))
                && (statusType == SESearchViewStatusTypes.eNone || WebDbStore.Int(v, "Status") == (int)statusType)
                && (userId <= 0 || permissionId == 0 || WebDbStore.Int(v, "OwnerUserId") == userId
                    || new dmSecurity().CheckPermissionOnEntity(userId, permissionId, GetSearchViewEntityType(statusType), WebDbStore.Int(v, "SearchViewId"))));
        }

        public DataTable GetSearchView(int userId, int datasourceId, int searchViewId, SESearchViewStatusTypes statusType, int startOffset, int batchCount, bool includeDeleted, string searchViewIdValues, int permissionId)
        {
            return Views(Find(userId, datasourceId, searchViewId, statusType, searchViewIdValues, permissionId).Skip(startOffset).Take(batchCount > 0 ? batchCount : int.MaxValue));
        }

        /// <summary>The views with the columns of their datasource (those of dbDatasourceHandler.ESEGetDataSourcesAsTable).</summary>
        public DataTable GetSearchViewWithCollectionInfo(int userId, int datasourceId, int searchViewId, SESearchViewStatusTypes statusType, string searchViewIdValues, int permissionId)
        {
            return WebDbStore.Typed("searchViewWithCollection", Enum.GetNames(typeof(ESESearchView)).Concat(Enum.GetNames(typeof(dbDatasourceHandler.ESEGetDataSourcesAsTable))),
                Find(userId, datasourceId, searchViewId, statusType, searchViewIdValues, permissionId).Select(v => v.Concat(WebDbStore.Find("datasource", "ci_id", WebDbStore.Int(v, "DataSourceId")) ?? new Dictionary<string, string>())
                    .GroupBy(c => c.Key).ToDictionary(g => g.Key, g => g.First().Value)), true, ESESearchView.DataSourceType, typeof(string), ESESearchView.DataSourceName, typeof(string),
                ESESearchView.CreatedOn, typeof(DateTime), ESESearchView.ModifiedOn, typeof(DateTime), ESESearchView.ModifiedByUser, typeof(int), dbDatasourceHandler.ESEGetDataSourcesAsTable.subclient_type, typeof(string));
        }

        /// <summary>Adds the view (no id) or updates the user's view; returns its row.</summary>
        public DataTable UpdateSearchView(int userId, DM2ContentIndexingMsg.SESearchView req, SESearchViewStatusTypes statusType, ref int errCode, ref string errMsg)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int id = req.searchViewId;
            if (id > 0 && WebDbStore.Find("searchView", "SearchViewId", id) == null)
            {
                errCode = 2;
                errMsg = "No search view " + id;
                return null;
            }
            if (id <= 0)
            {
                id = WebDbStore.NewId("searchView", "SearchViewId");
                WebDbStore.Insert("searchView", "SearchViewId", id, "OwnerUserId", userId, "CreatedOn", now, "OwnerType", req.ownerType);
            }
            WebDbStore.Update("searchView", new object[] { "SearchViewId", id }, "SearchViewName", req.searchViewName, "DataSourceId", req.dataSourceId,
                "DataSourceName", req.dataSourceName, "DataSourceType", req.dataSourceType.ToString(), "Status", (int)statusType, "Attribute", req.attribute,
                "ViewInfo", req.viewInfo, "ReferenceId", req.referenceId, "ModifiedByUser", userId, "ModifiedOn", now);
            errCode = 0;
            errMsg = string.Empty;
            return Views(WebDbStore.Select("searchView", "SearchViewId", id));
        }

        /// <summary>Marks the view deleted (status DELETE); the row answers ErrorCode and ErrorMsg (2 for no such view).</summary>
        public DataTable DeleteSearchView(int userId, int searchViewId, SESearchViewStatusTypes statusType)
        {
            bool deleted = WebDbStore.Update("searchView", new object[] { "SearchViewId", searchViewId }, "Status", (int)SESearchViewStatusTypes.DELETE, "ModifiedByUser", userId, "ModifiedOn", DateTimeOffset.UtcNow.ToUnixTimeSeconds()) > 0;
            return WebDbStore.Typed("DeleteSearchView", new[] { "ErrorCode", "ErrorMsg" },
                new[] { new Dictionary<string, string> { ["ErrorCode"] = deleted ? "0" : "2", ["ErrorMsg"] = deleted ? string.Empty : "No search view " + searchViewId } }, false, "ErrorCode", typeof(int));
        }

        public SESearchViewStatusTypes GetSearchViewStatusType(int searchViewId)
        {
            return (SESearchViewStatusTypes)WebDbStore.IntValue("searchView", "Status", "SearchViewId", searchViewId);
        }

        /// <summary>The entity type permissions of a view of that kind are checked on (search views; data sources for federated and report views).</summary>
        public static int GetSearchViewEntityType(SESearchViewStatusTypes statusType)
        {
            return statusType == SESearchViewStatusTypes.Federated || statusType == SESearchViewStatusTypes.Report ? 132 : 133;
        }

        public bool IsDefaultHandlerExists(int datasourceId, ref int handlerId)
        {
            Dictionary<string, string> v = WebDbStore.Find("searchView", "DataSourceId", datasourceId, "SearchViewName", "default");
            handlerId = WebDbStore.Int(v, "SearchViewId");
            return v != null;
        }

        public bool IsHandlerExists(int datasourceId, string handlerName, ref int handlerId)
        {
            Dictionary<string, string> v = WebDbStore.Find("searchView", "DataSourceId", datasourceId, "SearchViewName", handlerName);
            handlerId = WebDbStore.Int(v, "SearchViewId");
            return v != null;
        }

        /// <summary>The names of the collections of the source type (collection rows: coreName, sourceType).</summary>
        public HashSet<string> GetAllCollections(string sourceType)
        {
            return new HashSet<string>(WebDbStore.Select("collection", "sourceType", sourceType).Select(c => WebDbStore.Str(c, "coreName")), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The search views of the datasources of the entities (clients when the type is a client, else datasources; "ALL" for every one), of the handler name and datasource type where given.</summary>
        public DataTable GetDynamicFederatedDataSourceInfo(int userId, int entityType, string entityIds, string handlerName, bool applyExtendedFileSecurityFilter, string datasourceTypeName, bool reportsSearch, ref string errorMsg)
        {
            bool all = string.Equals(entityIds, "ALL", StringComparison.OrdinalIgnoreCase);
            HashSet<string> ids = new HashSet<string>((entityIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()));
            string idColumn = entityType == (int)CvEntitiesMsg.EntityType.CLIENT ? "ClientId" : "ci_id";
            return Views(Find(userId, 0, 0, SESearchViewStatusTypes.eNone, null, 0).Where(v =>
            {
                Dictionary<string, string> ds = WebDbStore.Find("datasource", "ci_id", WebDbStore.Str(v, "DataSourceId"));
                return ds != null && (all || ids.Contains(WebDbStore.Str(ds, idColumn) ?? string.Empty))
                    && (string.IsNullOrEmpty(handlerName) || string.Equals(WebDbStore.Str(v, ESESearchView.SearchViewName.ToString()), handlerName, StringComparison.OrdinalIgnoreCase))
                    && (string.IsNullOrEmpty(datasourceTypeName) || string.Equals(WebDbStore.Str(v, ESESearchView.DataSourceType.ToString()), datasourceTypeName, StringComparison.OrdinalIgnoreCase))
                    && (userId <= 0 || new dmSecurity().CheckPermissionOnEntity(userId, 1, 132, WebDbStore.Int(ds, "ci_id")));
            }));
        }

        /// <summary>The index servers of the datasources of the module types (datasource types) the user may see, of the entity (datasource) and node client where given.</summary>
        public List<DM2ContentIndexingMsg.CIServer> GetReportSearchEntities(int userId, List<int> moduleTypes, CvEntitiesMsg.EntityType entityType, string reportSearchType, string entityId, int nodeClientId, ref int errorCode, ref string errorMessage)
        {
            errorCode = 0;
            return WebDbStore.Select("datasource").Where(ds => moduleTypes.Contains(WebDbStore.Int(ds, "dsTypeId")) && (string.IsNullOrEmpty(entityId) || entityId == "0" || WebDbStore.Str(ds, "ci_id") == entityId)
                && (userId <= 0 || new dmSecurity().CheckPermissionOnEntity(userId, 1, entityType, WebDbStore.Int(ds, "ci_id"))))
                .SelectMany(ds => WebDbStore.Select("indexServer", "cloudId", WebDbStore.Str(ds, "cloud_id")).Where(n => nodeClientId <= 0 || WebDbStore.Int(n, "clientId") == nodeClientId)
                    .Select(n => new DM2ContentIndexingMsg.CIServer { dataSourceId = WebDbStore.Int(ds, "ci_id"), cloudID = WebDbStore.Int(ds, "cloud_id"), clientId = WebDbStore.Int(n, "clientId"),
                        clientName = WebDbStore.Str(n, "clientName"), cIServerURL = WebDbStore.Str(n, "url"), basePort = WebDbStore.Int(n, "port") })).ToList();
        }
    }
}
