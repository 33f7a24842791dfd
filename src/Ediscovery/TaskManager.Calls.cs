using System.Collections.Specialized;
using System.Xml;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        /// <summary>The filter query without its local-parameter block (RemoveLocalParams).</summary>
        internal static string aen(string fqFilter)
        {
            return RemoveLocalParams(fqFilter);
        }
    }

    internal static class TaskManagerCalls
    {
        /// <summary>An element named after the workflow input.</summary>
        internal static XmlElement CreateElement(this XmlDocument doc, WorkflowInput name)
        {
            return doc.CreateElement(name.ToString());
        }

        /// <summary>The commit parameters of posts to a data source (TaskManager.GetCommitParam), asked of a task manager.</summary>
        internal static NameValueCollection GetCommitParam(this TaskManager taskManager)
        {
            return TaskManager.GetCommitParam();
        }
    }
}
