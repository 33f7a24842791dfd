/*
 * A browse or find request: the WebServiceHeader, browse and find option objects, page number and
 * size, and flags for find and view-versions requests.
 */
namespace DM2ContentIndexingDataContract
{
    public class WebServiceReq
    {
        public WebBrowseAdvanced browseAdvanced;
        public int currentPage;
        public WebFindAdvanced findAdvanced;
        public WebFindFilesOption findFiles;
        public WebFindMailsOption findMails;
        public WebServiceHeader header;
        public bool isFindReq;
        public bool isViewVersionsReq;
        public bool isViewVersionsReqFieldSpecified;
        public int pageSize;
    }
}
