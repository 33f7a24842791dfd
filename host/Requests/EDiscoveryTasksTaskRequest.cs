namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the TaskManager calls on a task named by its id as text (and what they carry beside it).</summary>
    public class EDiscoveryTasksTaskRequest
    {
        public string taskId;
        public string extraCopyKey;
        public AppMsg.NameValueMaps request;
    }
}
