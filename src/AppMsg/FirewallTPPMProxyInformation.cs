/*
 * Lists the client entities held as adProxyList.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class FirewallTPPMProxyInformation
    {
        public List<CvEntitiesMsg.ClientEntity> adProxyList;
    }
}
