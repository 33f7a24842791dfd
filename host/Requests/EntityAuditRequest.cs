using System.Collections.Generic;
using com.pelvevel.biz.DM2Audit;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the e-discovery audit: the entity, the operation and its message lines, or the playback level to read.</summary>
    public class EntityAuditRequest
    {
        public List<DM2ContentIndexingMsg.AuditParamDetails> messages;
        public int entityType;
        public int entityId;
        public EDiscoveryAudit.EDiscoveryOperationType operation;
        public int playbackLevel;
    }
}
