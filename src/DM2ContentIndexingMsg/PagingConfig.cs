/*
 * Holds int limit and offset with a sort field and a SortDir, ASC by default.
 */
namespace DM2ContentIndexingMsg
{
    public class PagingConfig
    {
        public int limit;
        public int offset;
        public SortDir sortDirection;
        public string sortField;
    }
}
