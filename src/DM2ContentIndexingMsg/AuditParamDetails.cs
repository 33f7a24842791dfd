/*
 * A message id with the list of string data items for it.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class AuditParamDetails
    {
        public List<string> paramDatas;
        public int paramMsgId;
    }
}
