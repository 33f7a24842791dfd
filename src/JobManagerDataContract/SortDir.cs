/*
 * Sort directions for paging; DESC and ORDER_BY_DESCENDING are separate values and do not compare
 * equal.
 */
namespace JobManagerDataContract
{
    public enum SortDir
    {
        ASCENDING,
        DESC,
        ORDER_BY_DESCENDING
    }
}
