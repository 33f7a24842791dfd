using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVSearchGroup
    {
        public List<int> appIdList;
        public CVSearchType applicationType;
        public CVSearchFilter filter;
        public GroupName groupIdentifier;
        public IRBooleanOperator interGroupOP;
    }
}
