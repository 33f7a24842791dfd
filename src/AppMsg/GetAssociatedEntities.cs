/*
 * Lists generic entities together with one processing instruction info.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetAssociatedEntities
    {
        public List<CvEntitiesMsg.GenericEntity> entity;
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
    }
}
