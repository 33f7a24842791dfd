/*
 * A saved or running query: ids, name, query XML and terms, the CVSearchReq, session, owning user,
 * total hits and an int attribute.
 */
namespace DM2ContentIndexingDataContract
{
    public class SearchQuery
    {
        public string commServContainerGuid;
        public string queryId;
        public string queryName;
        public string queryXml;
        public CVSearchReq searchReq;
        public string searchTerms;
        public string sessionID;
        public long totalHits;
        public string userGuid;
        public int attr;
    }
}
