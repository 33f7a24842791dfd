/*
 * Returns audit entries together with a GenericResp status.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetEntityAuditDetailResp
    {
        public GenericResp status;
        public List<EntityAuditDetail> auditDetail;
    }
}
