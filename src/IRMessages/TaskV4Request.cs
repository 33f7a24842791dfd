/*
 * Request carrying a task kind, a data source id, an operation and a string payload.
 */
namespace IRMessages
{
    public class TaskV4Request
    {
        public ServerTaskType taskType;
        public long dataSourceId;
        public ContentOperationType operationType;
        public string ciData;
    }
}
