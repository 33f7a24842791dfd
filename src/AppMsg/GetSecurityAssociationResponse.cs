/*
 * Returns one security association wrapper per listed entity.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetSecurityAssociationResponse
    {
        public List<EntitySecurityAssociation> securityAssociations;
    }
}
