namespace AppMsg
{
    public class UpdateSecurityAssociationRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public Associations entityAssociated;
        public SecurityAssociationForEntityList securityAssociations;
    }
}
