/*
 * Mail options of a find request, naming the mailbox path.
 */
namespace databrowseDataContract
{
    public class WebServiceFindMailsOption
    {
        public string mailBoxPath;
    }
}
