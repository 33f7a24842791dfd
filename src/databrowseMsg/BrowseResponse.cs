/*
 * Browse response message: the result and any error or warning messages.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class BrowseResponse
    {
        public BrowseResult browseResult;
        public List<BrowseError> messages;
    }
}
