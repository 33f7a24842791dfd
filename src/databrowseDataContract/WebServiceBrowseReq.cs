/*
 * Browse request of the web service: header, advanced options, source path, page number and size.
 */
namespace databrowseDataContract
{
    public class WebServiceBrowseReq
    {
        public WebServiceBrowseAdvanced advanced;
        public int currentPage;
        public WebServiceBrowseHeader header;
        public int pageSize;
        public string srcPath;
    }
}
