/*
 * Lists security associations with their operation type and an int processHiddenPermission.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class SecurityAssociationForEntityList
    {
        public ListOperationType associationsOperationType;
        public int processHiddenPermission;
        public List<SecurityAssociationForEntity> associations;
    }
}
