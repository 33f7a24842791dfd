using System;
using System.Collections.Generic;

namespace AppMsg
{
    public class CVCentralIndexItemReq
    {
        public CvEntitiesMsg.GenericEntity appId;
        public IndexOperationType opType;
        public AnalyticsEngineType roleType;
        public UInt64 jobId;
        public string transactionID;
        public int tranClientId;
        public int cloudId;
        public string collectPath;
        public CollectType collectType;
        public bool noCommit;
        public bool includeAllParents;
        public int entityExtractionPolicyId;
        public RecoveryPoint recoveryPoint;
        public IndexingOptions indexingOptions;
        public List<CVCentralIndexItem> indexItems;
        public bool isrecoveryPointSet
        {
            get { return recoveryPoint != null; }
        }
    }
}
