using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Per-node entry: operation kind, status, the node's client entity and name-value metadata.
    /// </summary>
    public class CloudNodeInfo
    {
        public CommonMsg.OperationType opType;
        public OperationStatus status;
        public CvEntitiesMsg.ClientEntity nodeClientEntity;
        public List<NameValueMap> nodeMetaInfos;
    }
}
