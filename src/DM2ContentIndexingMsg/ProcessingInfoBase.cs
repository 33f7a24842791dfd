/*
 * Holds one CvEntitiesMsg.ProcessingInstructionInfo as its only field.
 */
namespace DM2ContentIndexingMsg
{
    public class ProcessingInfoBase
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
    }
}
