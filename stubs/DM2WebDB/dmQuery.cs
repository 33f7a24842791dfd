// Stand-in for the management server's saved queries table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmQuery : dbBase, dmInterface.IdmQuery
    {
        [Flags]
        public enum DMQueryAttributes
        {
            None = 0,
            usedInSearch = 1,
            QueryObject = 2,
            QUERY_TYPE_QUERYSET = 4
        }

        public enum Columns
        {
            QueryObject,
            ID,
            QUERY_NAME,
            SEARCH_TEXT,
            QUERY_XML,
            USER_GUID,
            SESSION_ID,
            COMMSERV_GUID,
            ATTR,
            SEARCH_SCOPE,
            TOTAL_HITS
        }

        // A saved query row carries the columns of Columns (ID is handed out by Insert).
        public static dmInterface.IdmQuery instance()
        {
            return new dmQuery();
        }

        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.ToTable("query", rows, Enum.GetNames(typeof(Columns)));
        }

        private static bool HasAttribute(Dictionary<string, string> q, DMQueryAttributes attribute)
        {
            return attribute == DMQueryAttributes.None || (WebDbStore.Int(q, Columns.ATTR.ToString()) & (int)attribute) != 0;
        }

        public bool Insert()
        {
            int id = WebDbStore.NewId("query", Columns.ID.ToString());
            this[Columns.ID.ToString()] = id;
            WebDbStore.Insert("query", values.SelectMany(v => new[] { v.Key, v.Value }).ToArray());
            return true;
        }

        public bool Delete()
        {
            return WebDbStore.Delete("query", Columns.ID.ToString(), this[Columns.ID.ToString()]) > 0;
        }

        public DataTable Select(string userGuid, string queryName, string queryId, DMQueryAttributes attribute)
        {
            return Table(WebDbStore.Select("query", Columns.USER_GUID.ToString(), userGuid).Where(q => (queryName == null || WebDbStore.Str(q, Columns.QUERY_NAME.ToString()) == queryName)
                && (string.IsNullOrEmpty(queryId) || WebDbStore.Str(q, Columns.ID.ToString()) == queryId)));
        }

        public DataTable Select(string userGuid, string queryName, DMQueryAttributes attribute, string containerGuid)
        {
            return Table(WebDbStore.Select("query", Columns.USER_GUID.ToString(), userGuid, Columns.QUERY_NAME.ToString(), queryName).Where(q => HasAttribute(q, attribute)
                && (string.IsNullOrEmpty(containerGuid) || WebDbStore.Str(q, Columns.COMMSERV_GUID.ToString()) == containerGuid)));
        }

        public DataTable Select(string userGuid, DMQueryAttributes attribute, string containerGuid, int startIndex, int pageSize, string orderBy, ref int totalRows, string searchText)
        {
            List<Dictionary<string, string>> rows = WebDbStore.Select("query", Columns.USER_GUID.ToString(), userGuid).Where(q => HasAttribute(q, attribute)
                && (string.IsNullOrEmpty(containerGuid) || WebDbStore.Str(q, Columns.COMMSERV_GUID.ToString()) == containerGuid)
                && (string.IsNullOrEmpty(searchText) || (WebDbStore.Str(q, Columns.SEARCH_TEXT.ToString()) ?? string.Empty).Contains(searchText))).ToList();
            totalRows = rows.Count;
            return Table(rows.Skip(startIndex).Take(pageSize > 0 ? pageSize : int.MaxValue));
        }

        public int getUserQueryCount(string userGuid)
        {
            return WebDbStore.Select("query", Columns.USER_GUID.ToString(), userGuid).Count;
        }

        public bool UpdateSearchQuery(string userGuid, string sessionId, string searchText, string queryXml, string queryId)
        {
            return WebDbStore.Update("query", new object[] { Columns.ID.ToString(), queryId, Columns.USER_GUID.ToString(), userGuid },
                Columns.SESSION_ID.ToString(), sessionId, Columns.SEARCH_TEXT.ToString(), searchText, Columns.QUERY_XML.ToString(), queryXml) > 0;
        }

        private static string Property(Dictionary<string, string> datasource, string name)
        {
            return WebDbStore.Value("datasourceProp", "value", "datasourceId", WebDbStore.Str(datasource, "ci_id"), "name", name);
        }

        /// <summary>The file-server nodes (clients) with their archiving datasources and subclients, filtered and paged; the totals count clients and datasources before paging.</summary>
        public DataTable EDiscoveryGetNodes(int clientId, int clientGroup, int userId, ref int clientCount, ref int datasourceCount, int offset, int limit, string clientNameFilter, int clientGroupFilter,
            string datasourceType, string dsDisplayNameFilter, string planNameFilter, string crawlType, int sortBy, int sortDir)
        {
            DataTable t = WebDbStore.NewTable("clientId", typeof(int), "clientDisplayName", typeof(string), "datasourceId", typeof(int), "dsDisplayName", typeof(string),
                "subClientId", typeof(int), "subClientName", typeof(string), "crawlType", typeof(int), "includeDirectoryPath", typeof(string),
                "clientName", typeof(string), "nethostName", typeof(string), "datasourceName", typeof(string), "datasourceType", typeof(string));
            List<string> types = (datasourceType ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<Dictionary<string, string>> rows = WebDbStore.Select("datasource").Where(ds => (clientId == 0 || (clientGroup == 0 ? WebDbStore.Int(ds, "ClientId") == clientId : WebDbStore.Find("clientGroupMember", "clientGroupId", clientId, "clientId", WebDbStore.Str(ds, "ClientId")) != null))
                && (types.Count == 0 || types.Contains(Enum.TryParse(WebDbStore.Str(ds, "subclient_type"), out DM2ContentIndexingMsg.SEDSType t) ? t.ToString() : WebDbStore.Str(ds, "subclient_type"))) && (string.IsNullOrEmpty(dsDisplayNameFilter) || (WebDbStore.Str(ds, "displayName") ?? string.Empty).Contains(dsDisplayNameFilter))
                && (string.IsNullOrEmpty(clientNameFilter) || (WebDbStore.Value("client", "name", "id", WebDbStore.Str(ds, "ClientId")) ?? string.Empty).Contains(clientNameFilter))
                && (string.IsNullOrEmpty(crawlType) || Property(ds, "crawltype") == crawlType) && (string.IsNullOrEmpty(planNameFilter) || (Property(ds, "planName") ?? string.Empty).Contains(planNameFilter))
                && (clientGroupFilter == 0 || WebDbStore.Find("clientGroupMember", "clientGroupId", clientGroupFilter, "clientId", WebDbStore.Str(ds, "ClientId")) != null)
                && new dmSecurity().CheckPermissionOnEntity(userId, 1, 3, WebDbStore.Int(ds, "ClientId"))).ToList();
            clientCount = rows.Select(ds => WebDbStore.Str(ds, "ClientId")).Distinct().Count();
            datasourceCount = rows.Count;
            IEnumerable<Dictionary<string, string>> page = (sortDir == 1 ? rows.OrderByDescending(ds => WebDbStore.Str(ds, "displayName")) : rows.OrderBy(ds => WebDbStore.Str(ds, "displayName"))).Skip(offset).Take(limit > 0 ? limit : int.MaxValue);
            foreach (Dictionary<string, string> ds in page)
            {
                int id = WebDbStore.Int(ds, "ci_id");
                Dictionary<string, string> props = new sea.dbDatasourceHandler().GetDatasourceProperty(id, null);
                string sc;
                int subclientId = props.TryGetValue("subclientid", out sc) ? int.Parse(sc) : 0;
                string crawl;
                t.Rows.Add(WebDbStore.Int(ds, "ClientId"), WebDbStore.Value("client", "displayName", "id", WebDbStore.Str(ds, "ClientId")) ?? WebDbStore.Value("client", "name", "id", WebDbStore.Str(ds, "ClientId")),
                    id, WebDbStore.Str(ds, "displayName"), subclientId, WebDbStore.Value("subclient", "name", "id", subclientId), props.TryGetValue("crawltype", out crawl) ? int.Parse(crawl) : 0,
                    string.Join(";", WebDbStore.List(WebDbStore.Find("subclient", "id", subclientId), "content")), WebDbStore.Value("client", "name", "id", WebDbStore.Str(ds, "ClientId")),
                    WebDbStore.Value("client", "hostName", "id", WebDbStore.Str(ds, "ClientId")), WebDbStore.Str(ds, "ci_name"), WebDbStore.Str(ds, "subclient_type"));
            }
            return t;
        }
    }
}
