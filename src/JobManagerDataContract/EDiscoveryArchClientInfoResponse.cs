/*
 * List of archive client rows with one generic error response.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class EDiscoveryArchClientInfoResponse
    {
        public List<EDiscoveryArchClientInfo> archClients;
        public GenericResp errorResp;
    }
}
