/*
 * Identifies a task by its id only.
 */
namespace CvEntitiesMsg
{
    public class TaskEntity
    {
        public int taskId;
    }
}
