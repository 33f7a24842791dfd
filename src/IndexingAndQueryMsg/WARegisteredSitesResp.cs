/*
 * Response listing registered sites alongside one error object.
 */
using System.Collections.Generic;

namespace IndexingAndQueryMsg
{
    public class WARegisteredSitesResp
    {
        public List<WARegisterSiteData> listOfSites;
        public DM2ContentIndexingDataContract.Error errorObject;
    }
}
