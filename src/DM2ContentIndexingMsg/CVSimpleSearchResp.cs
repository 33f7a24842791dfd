/*
 * Pairs an error list with a search result held as one string.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSimpleSearchResp
    {
        public List<Error> errList;
        public string searchResult;
    }
}
