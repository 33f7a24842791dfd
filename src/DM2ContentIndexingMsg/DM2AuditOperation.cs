/*
 * Records a user id, a client id, an operation message id and a list of audit parameters.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2AuditOperation
    {
        public int userId;
        public int clientId;
        public int operationMsgId;
        public List<AuditParamDetails> paramList;
    }
}
