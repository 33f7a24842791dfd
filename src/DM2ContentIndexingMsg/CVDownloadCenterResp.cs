/*
 * Download center results with facet results, processing info and errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVDownloadCenterResp
    {
        public List<Error> errList;
        public SearchFacetResults facetResults;
        public GProcessingInfo proccessingInfo;
        public GDownloadCenterResultItems searchResult;
    }
}
