/*
 * Extends DM2ContentIndexingMsg.ProcessingInfoBase with the entity being changed and its list of
 * security associations.
 */
namespace AppMsg
{
    public class UpdateSecurityAssociationRequest : DM2ContentIndexingMsg.ProcessingInfoBase
    {
        public Associations entityAssociated;
        public SecurityAssociationForEntityList securityAssociations;
    }
}
