/*
 * Reports found and updated counts as longs with error and summary string lists.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchAndUpdateResp
    {
        public List<string> errors;
        public long numFound;
        public long numUpdated;
        public List<string> summary;
    }
}
