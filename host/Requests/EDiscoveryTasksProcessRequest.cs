using com.pelvevel.biz.Ediscovery;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of TaskManager.ProcessTaskRequest: the task request and what to do with it.</summary>
    public class EDiscoveryTasksProcessRequest
    {
        public WebReportMsg.EDiscoveryCreateTaskReq request;
        public TaskManager.GdprRequestType type;
    }
}
