/*
 * Four parameter names valued 0 to 3 in declaration order.
 */
namespace com.pelvevel.biz.search
{
    public enum SearchParamName
    {
        FROM_RECORD,
        RESULT_RECORD_COUNT,
        SORT_COLUMN_ORDER,
        SORT_COLUMN
    }
}
