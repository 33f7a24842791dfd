/*
 * Pairs a search type with a list of integer application ids.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVGalaxySecurityGroup
    {
        public List<int> appIdList;
        public CVSearchType applicationType;
    }
}
