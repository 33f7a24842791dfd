/*
 * XmlMsg subclass describing a cloud for one operation: its server type and operation kind,
 * whether nodes are configured, its cloud, index server, storage policy and plan entities, Solr
 * settings for a single cloud or a pool, name-value metadata, and a per-node list.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class CloudInfo : XmlMsg
    {
        public CloudServerType type;
        public CommonMsg.OperationType opType;
        public bool configureNodes;
        public CvEntitiesMsg.SearchCloudEntity cloudInfoEntity;
        public CvEntitiesMsg.ClientEntity indexServerClient;
        public CvEntitiesMsg.StoragePolicyEntity storagePolicy;
        public CvEntitiesMsg.PlanEntity planInfo;
        public SolrCloudInfo solrCloudInfo;
        public SolrCloudPoolInfo solrCloudPoolInfo;
        public List<NameValueMap> cloudMetaInfos;
        public List<CloudNodeInfo> cloudNodes;
    }
}
