/*
 * Asks for client properties by associations, with processing instructions.
 */
namespace AppMsg
{
    public class GetClientPropertiesRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public Associations association;
    }
}
