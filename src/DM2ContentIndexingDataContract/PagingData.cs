/*
 * Paging settings for fetching files and emails: start index, page size, an ordering clause string
 * and a request label.
 */
namespace DM2ContentIndexingDataContract
{
    public class PagingData
    {
        public bool fetchEmails;
        public bool fetchFiles;
        public string orderByClause;
        public int pageSize;
        public string requestFired;
        public int startIndex;
    }
}
