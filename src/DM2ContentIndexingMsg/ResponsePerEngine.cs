/*
 * Groups an engine id and name with processing info, result items and a CVXformedSearchResp.
 */
namespace DM2ContentIndexingMsg
{
    public class ResponsePerEngine
    {
        public string engineid;
        public string enginename;
        public GProcessingInfo proccessingInfo;
        public GResultItems resultItems;
        public CVXformedSearchResp resultXform;
    }
}
