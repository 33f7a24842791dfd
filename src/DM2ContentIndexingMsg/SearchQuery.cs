/*
 * Groups query id, query XML, search terms, session id and user GUID strings.
 */
namespace DM2ContentIndexingMsg
{
    public class SearchQuery
    {
        public string queryId;
        public string queryXml;
        public string searchTerms;
        public string sessionID;
        public string userGuid;
    }
}
