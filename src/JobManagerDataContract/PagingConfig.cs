/*
 * One page of a list: its start offset, its size limit, and the sort field and direction.
 */
namespace JobManagerDataContract
{
    public class PagingConfig
    {
        public int offset;
        public int limit;
        public string sortField;
        public SortDir sortDirection;
    }
}
