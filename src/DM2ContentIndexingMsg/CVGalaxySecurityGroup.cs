/*
 * Security scope for a search: app id list, application and search types, commcell number,
 * clients, and a flag to match by app type group names.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVGalaxySecurityGroup
    {
        public List<int> appIdList;
        public CVSearchType applicationType;
        public int ccn;
        public List<CVGalaxySecurityClient> clients;
        public bool searchByAppTypeGroupNames;
        public CVSearchType searchType;
    }
}
