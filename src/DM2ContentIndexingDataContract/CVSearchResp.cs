/*
 * Carries a search reply: a list of errors, processing info, a query id and the result items.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVSearchResp
    {
        public List<Error> errList;
        public SearchProcessingInfo proccessingInfo;
        public string queryId;
        public GResultItems searchResult;
    }
}
