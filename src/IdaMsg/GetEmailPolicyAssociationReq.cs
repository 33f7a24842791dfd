/*
 * Request naming a property level, a discovery mode, one association and processing instructions;
 * the mode defaults to 0, DiscoverUserMailBox.
 */
namespace IdaMsg
{
    public class GetEmailPolicyAssociationReq
    {
        public AppMsg.ListPropertyLevels level;
        public EmailDiscoverByType discoverType;
        public EmailPolicyAssociation emailAssociation;
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
    }
}
