using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchResp
    {
        public SearchFacetResults facetResults;
        public SearchProvider currCIEngineType;
        public string engineid;
        public List<Error> errList;
        public GProcessingInfo proccessingInfo;
        public string queryId;
        public List<ResponsePerEngine> resultPerEngine;
        public CVXformedSearchResp resultXform;
        public CVSearchReq searchRequest;
        public GResultItems searchResult;
        public string streamResultsId;
    }
}
