/*
 * Paging and sorting settings; an unset sortDirection holds ASC, the first SortDir member.
 */
namespace DM2ContentIndexingDataContract
{
    public class PagingConfig
    {
        public int limit;
        public int offset;
        public SortDir sortDirection;
        public string sortField;
    }
}
