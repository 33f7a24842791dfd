/*
 * A query: its type, its id and its where-clause conditions.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class Query
    {
        public DM2WebLib.QueryType type;
        public string queryId;
        public List<Criteria> whereClause;
    }
}
