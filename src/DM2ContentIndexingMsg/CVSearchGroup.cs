/*
 * A search group: one filter or a list of filters, group id and name, an inter-group operator and
 * an oldCriteria flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchGroup
    {
        public CVSearchFilter filter;
        public List<CVSearchFilter> filters;
        public int groupId;
        public GroupName groupIdentifier;
        public IRBooleanOperator interGroupOP;
        public bool oldCriteria;
    }
}
