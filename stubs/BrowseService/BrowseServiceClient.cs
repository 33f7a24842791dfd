// Stand-in for the client of the browse web service (a separate service on the management server's
// machine, not part of this back end): every message fails as an unreachable service does.
using System.ServiceModel;

namespace com.pelvevel.biz.browse
{
    public class BrowseServiceClient
    {
        public string processXmlMessage(string request)
        {
            throw new EndpointNotFoundException("The browse service is not available on this machine.");
        }
    }
}
