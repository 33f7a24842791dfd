namespace DM2ContentIndexingMsg
{
    public class GProcessingInfo
    {
        public int sampledHits;
        public string keywords;
        public string nextCursorMark;
        public long totalSize;
        public long updatedRows;
        public ulong fromResultOffset;
        public int pageSize;
        public string queryString;
        public string searchRequestId;
        public string timeTakenSeconds;
        public long totalHits;
    }
}
