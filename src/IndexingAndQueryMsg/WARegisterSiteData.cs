/*
 * One registered site: ids, permission, names, email, times, a domain list and an error object;
 * the list and objects start null.
 */
using System.Collections.Generic;

namespace IndexingAndQueryMsg
{
    public class WARegisterSiteData
    {
        public int userID, userPermission;
        public string siteName, siteGUID, siteData, email, clientName;
        public long creationTime, modifiedTime;
        public List<string> listOfDomains;
        public DM2ContentIndexingDataContract.Error errorObject;
    }
}
