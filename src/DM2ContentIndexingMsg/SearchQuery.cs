namespace DM2ContentIndexingMsg
{
    public class SearchQuery
    {
        public string attr;
        public string commServContainerGuid;
        public string queryId;
        public string queryName;
        public string queryXml;
        public string searchTerms;
        public string sessionID;
        public int totalHits;
        public string userGuid;
    }
}
