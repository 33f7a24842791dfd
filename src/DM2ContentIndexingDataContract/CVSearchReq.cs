/*
 * Carries a search request: an advanced group of common and galaxy filters, facet requests, target
 * servers, site and compliance modes, and two user records. GetComplianceSearchMode returns the
 * stored mode as it is; when unset it is INDEX_CATALOGUE, the zero value.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVSearchReq
    {
        public CvAdvancedSearchGroup advSearchGrp;
        public UserInfo dominoUserInformation;
        public FacetRequests facetRequests;
        public List<CIServer> listOfCIServer;
        public SiteMode mode;
        public ComplianceSearchMode complianceSearchMode;
        public SearchProcessingInfo searchProcessingInfo;
        public UserInfo userInformation;

        public ComplianceSearchMode GetComplianceSearchMode()
        {
            return complianceSearchMode;
        }
    }
}
