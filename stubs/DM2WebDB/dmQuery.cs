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
    }
}
