/*
 * Browse response of the web service contract, holding its error list.
 */
using System.Collections.Generic;

namespace databrowseDataContract
{
    public class BrowseResponse
    {
        public List<BrowseError> messages;
    }
}
