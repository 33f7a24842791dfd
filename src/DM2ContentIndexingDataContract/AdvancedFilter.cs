/*
 * Describes a filter built from where-clause conditions, with an optional group-by column that has
 * its own paging and switches to skip the grouping or the item results.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AdvancedFilter
    {
        public string groupByColumn;
        public PagingData groupByPagingData;
        public bool ignoreGroupingResults;
        public bool ignoreResultItems;
        public List<FilterCondition> whereClauses;
    }
}
