/*
 * Result of a browse: the list of browse entries returned.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class BrowseResult
    {
        public List<BrowseData> dataResultSet;
    }
}
