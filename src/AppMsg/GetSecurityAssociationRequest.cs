/*
 * Asks for an entity's security associations; processHiddenPermission is a plain int.
 */
namespace AppMsg
{
    public class GetSecurityAssociationRequest
    {
        public int processHiddenPermission;
        public Associations entityAssociated;
    }
}
