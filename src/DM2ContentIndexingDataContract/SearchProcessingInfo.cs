/*
 * Search paging state: unsigned page size, query parameters, result offset and total hit count as
 * a long.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class SearchProcessingInfo
    {
        public uint pageSize;
        public List<SearchParameters> queryParams;
        public int resultOffset;
        public long totalHits;
    }
}
