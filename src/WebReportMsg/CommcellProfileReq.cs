/*
 * A profile request: the profile entity, the operation and its profile tasks.
 */
using System.Collections.Generic;

namespace WebReportMsg
{
    public class CommcellProfileReq
    {
        public ProfileEntity entity;
        public CommonMsg.OperationType operation;
        public List<CommcellProfileTask> tasks;
    }
}
