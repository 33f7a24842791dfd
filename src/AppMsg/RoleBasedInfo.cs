/*
 * Describes one role: operation type, status, id, name and metadata pairs; an unset status is
 * NULL.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class RoleBasedInfo
    {
        public CommonMsg.OperationType operationType;
        public OperationStatus status;
        public int roleId;
        public string roleName;
        public List<NameValueMap> roleMetaInfos;
    }
}
