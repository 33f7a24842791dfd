/*
 * Submits or names an async task by id and type, with its search-and-update request.
 */
namespace DM2ContentIndexingMsg
{
    public class AsyncTaskReq
    {
        public SearchAndUpdateReq searchAndUpdateReq;
        public string taskId;
        public AsyncTaskType taskType;
    }
}
