/*
 * A client by id and name with its app type group names.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVGalaxySecurityClient
    {
        public List<string> appTypeGroups;
        public int clientId;
        public string clientName;
    }
}
