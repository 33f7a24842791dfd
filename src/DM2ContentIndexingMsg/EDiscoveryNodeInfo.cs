/*
 * Describes one node: a client entity, its custom properties and a list of child entries, each
 * holding a data source entity.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryNodeInfo
    {
        public List<EDiscoveryChildInfo> childs;
        public global::CvEntitiesMsg.ClientEntity clientEntity;
        public NameValueMaps customProperties;
    }
}
