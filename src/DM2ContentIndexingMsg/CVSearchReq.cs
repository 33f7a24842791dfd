using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchReq
    {
        public CvAdvancedSearchGroup advSearchGrp;
        public string clientType;
        public UserInfo dominoUserInformation;
        public global::databrowseMsg.FacetRequests facetRequests;
        public bool includeDefaultFacets;
        public bool includeDefaultFacetsFieldSpecified;
        public List<CIServer> listOfCIServer;
        public bool listOfCIServerFieldSpecified;
        public SiteMode mode;
        public string queryId;
        public SearchProcessingInfo searchProcessingInfo;
        public CVSearchRefinementReq searchRefinementOptions;
        public string searchRequestID;
        public string sessionId;
        public UserInfo userInformation;
    }
}
