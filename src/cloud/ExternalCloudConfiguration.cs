using System;
using System.Linq;

namespace com.pelvevel.biz.cloud
{
    /// <summary>
    /// A legacy analytics server (EXTERNAL): an index server of one node with its data directory,
    /// added without a pool.
    /// </summary>
    public class ExternalCloudConfiguration : IndexServerCloudConfiguration
    {
        public ExternalCloudConfiguration(AppMsg.CloudServerType servertype) : base(servertype)
        {
        }

        protected override bool DoCustomCloudInfoValidation(AppMsg.CloudInfo inpCloudInfo)
        {
            string dataDirectory = SolrCloudConfiguration.NodeProperty.GetClientName(SolrCloudConfiguration.NodeProperty.NodeName.DATA_DIRECTORY);
            DoCustomNodeOperationValidation(inpCloudInfo.cloudInfoEntity.cloudId, inpCloudInfo.cloudNodes, inpCloudInfo.cloudMetaInfos?.Where(item => dataDirectory.Equals(item.name, StringComparison.InvariantCultureIgnoreCase)).ToDictionary(item => item.name.ToLower(), item => (object)item.value));
            return DoCustomRoleOperationValidation(inpCloudInfo.cloudInfoEntity.cloudId, inpCloudInfo.solrCloudInfo?.roles);
        }
    }
}
