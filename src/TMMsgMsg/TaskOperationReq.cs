/*
 * Names an operation on tasks, given by unsigned ids and task entities.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class TaskOperationReq
    {
        public TaskOpType opType;
        public List<uint> taskIds;
        public List<CvEntitiesMsg.TaskEntity> taskEntities;
    }
}
