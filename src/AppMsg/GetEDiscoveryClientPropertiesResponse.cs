/*
 * Returns a list of eDiscovery client properties.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetEDiscoveryClientPropertiesResponse
    {
        public List<EDiscoveryClientProperties> eDiscoveryClientProp;
    }
}
