/*
 * Reports paging and totals: a 64-bit offset, total hits, total size and updated rows; an integer
 * page size and sampled hits; a cursor mark; query and keyword strings; and time taken as text.
 */
namespace DM2ContentIndexingMsg
{
    public class GProcessingInfo
    {
        public long fromResultOffset;
        public string keywords;
        public string nextCursorMark;
        public int pageSize;
        public string queryString;
        public int sampledHits;
        public string searchRequestId;
        public string timeTakenSeconds;
        public long totalHits;
        public long totalSize;
        public long updatedRows;
    }
}
