/*
 * Request carrying index items for one operation: target entity, operation and engine types, job
 * and transaction ids, cloud, collect path and type, commit and parent flags, recovery point and
 * indexing options.
 */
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
        // Read and written as its array, so that an absent indexItems element reads as null (XmlSerializer hands an empty list).
        [System.Xml.Serialization.XmlIgnore]
        public List<CVCentralIndexItem> indexItems;
        /// <summary>
        /// The getter builds a new array on each read and the setter builds a new list from the
        /// array, so null stays null both ways; JSON skips this property and writes indexItems
        /// itself.
        /// </summary>
        [System.Xml.Serialization.XmlArray("indexItems"), Newtonsoft.Json.JsonIgnore]
        public CVCentralIndexItem[] indexItemsArray { get { return indexItems?.ToArray(); } set { indexItems = value == null ? null : new List<CVCentralIndexItem>(value); } }
        /// <summary>
        /// Has no setter: true exactly when recoveryPoint is not null.
        /// </summary>
        public bool isrecoveryPointSet
        {
            get { return recoveryPoint != null; }
        }
    }
}
