using System.Collections.Generic;

namespace CvEntitiesMsg
{
    public class GetAssociatedEntities
    {
        public List<GenericEntity> entity;
        public ProcessingInstructionInfo processinginstructioninfo;
    }
}
