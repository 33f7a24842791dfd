using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class SearchProcessingInfo
    {
        public List<SearchParameters> queryParams;
        public long totalHits;
    }
}
