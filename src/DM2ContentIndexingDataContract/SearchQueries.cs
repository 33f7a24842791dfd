/*
 * Wraps a list of SearchQuery entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class SearchQueries
    {
        public List<SearchQuery> searchQueryList;
    }
}
