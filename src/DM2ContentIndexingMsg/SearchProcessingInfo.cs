/*
 * Groups paging as a uint page size and long offset, an int sample size, query parameters and
 * PagingConfig sort entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchProcessingInfo
    {
        public uint pageSize;
        public List<SearchParameters> queryParams;
        public long resultOffset;
        public int sampleSize;
        public List<PagingConfig> sortParams;
    }
}
