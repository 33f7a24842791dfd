/*
 * Bundles eleven public fields into one response object with no logic: engine identity, error
 * list, facets, processing info, result items, transformed results and the request it answers.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchResp
    {
        public SearchProvider currCIEngineType;
        public string engineid;
        public List<Error> errList;
        public SearchFacetResults facetResults;
        public GProcessingInfo proccessingInfo;
        public string queryId;
        public List<ResponsePerEngine> resultPerEngine;
        public CVXformedSearchResp resultXform;
        public CVSearchReq searchRequest;
        public GResultItems searchResult;
        public string streamResultsId;
    }
}
