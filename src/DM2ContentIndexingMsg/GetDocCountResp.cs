/*
 * Pairs a list of Error entries with a long totalHits count.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetDocCountResp
    {
        public List<Error> errList;
        public long totalHits;
    }
}
