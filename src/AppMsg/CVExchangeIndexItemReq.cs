/*
 * Exchange index request: app, user and client entities, recovery point, retention type, retention
 * flags and the item list.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class CVExchangeIndexItemReq
    {
        public CvEntitiesMsg.GenericEntity appId;
        public CvEntitiesMsg.UserEntity user;
        public CvEntitiesMsg.ClientEntity exchangeClient;
        public RecoveryPoint recoveryPoint;
        public int retentionOpType;
        public bool skipBasicRetention;
        public bool isAIPTagBasedRetention;
        public bool isRetentionTagBasedRetention;
        /// <summary>
        /// These three is...Set flags are plain fields the caller sets; unlike isrecoveryPointSet
        /// and isexchangeClientSet below, they are not derived from other fields.
        /// </summary>
        public bool isskipBasicRetentionSet;
        public bool isisAIPTagBasedRetentionSet;
        public bool isisRetentionTagBasedRetentionSet;
        public List<CVCentralIndexItem> indexItems;
        public bool isrecoveryPointSet
        {
            get { return recoveryPoint != null; }
        }
        public bool isexchangeClientSet
        {
            get { return exchangeClient != null; }
        }
    }
}
