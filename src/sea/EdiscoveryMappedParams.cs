/*
 * Names query parameters as enum members; NONE is 10 and SELECT_ALL is 11.
 */
namespace com.pelvevel.biz.sea
{
    #region Data-Contracts

    public enum EdiscoveryMappedParams
    {
       QUERY, ROWS, START, STOP, SORT, FILTER_QUERY,FIELDS, FACET, FACET_FIELD, RETURN_TYPE,NONE,SELECT_ALL
    }

    #endregion
}
