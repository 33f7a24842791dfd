// Stand-in for the management server's saved queries table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmQuery
    {
        public enum DMQueryAttributes
        {
            usedInSearch,
            QueryObject,
            QUERY_TYPE_QUERYSET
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
    }
}
