namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the TaskManager calls on a task by its number (and, for the permission check, a user).</summary>
    public class EDiscoveryTasksTaskIdRequest
    {
        public int taskId;
        public int userId;
    }
}
