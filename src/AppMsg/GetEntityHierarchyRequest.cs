/*
 * Asks for an entity hierarchy by associations; withBackup defaults to false.
 */
namespace AppMsg
{
    public class GetEntityHierarchyRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public Associations association;
        public bool withBackup;
    }
}
