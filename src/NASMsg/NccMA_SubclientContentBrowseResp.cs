/*
 * A browse answer: error code and message, the path that was browsed, and the entries found.
 */
using System.Collections.Generic;

namespace NASMsg
{
    public class NccMA_SubclientContentBrowseResp
    {
        public int errorCode;
        public string errorMessage, browsePath;
        public List<NccMA_BrowseContent> browseList;
    }
}
