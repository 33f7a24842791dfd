/*
 * Request message whose only field is a processing-instruction info entity.
 */
namespace ApiMsg
{
    public class GetProfileNotifierEmailReq
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
    }
}
