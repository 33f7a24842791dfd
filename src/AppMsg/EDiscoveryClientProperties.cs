/*
 * Pairs an eDiscovery client entity with its eDiscovery info and a list of metrics backup sets.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class EDiscoveryClientProperties
    {
        public CvEntitiesMsg.ClientEntity eDiscoveryClient;
        public EDiscoveryInfo eDiscoveryClientInfo;
        public List<MetricsBackupSet> metricsBackupSetList;
    }
}
