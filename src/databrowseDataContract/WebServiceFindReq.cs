/*
 * Find request of the web service: header, advanced, file and mail options, page number and size.
 */
namespace databrowseDataContract
{
    public class WebServiceFindReq
    {
        public WebServiceFindAdvancedOption advanced;
        public int currentPage;
        public WebServiceFindFilesOption files;
        public WebServiceBrowseHeader header;
        public WebServiceFindMailsOption mails;
        public int pageSize;
    }
}
