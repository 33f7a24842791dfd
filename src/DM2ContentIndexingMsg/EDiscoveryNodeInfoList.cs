/*
 * Returns a node list with total client and data source counts and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryNodeInfoList
    {
        public Error error;
        public List<EDiscoveryNodeInfo> nodeList;
        public int totalClientCount;
        public int totalDsCount;
    }
}
