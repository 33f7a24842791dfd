/*
 * Several web service browse responses gathered in one list.
 */
using System.Collections.Generic;

namespace databrowseDataContract
{
    public class BrowseResponseList
    {
        public List<BrowseResponse> browseResponses;
    }
}
