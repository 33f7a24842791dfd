/*
 * Reports an async task's id and state, error text and code, and its search-and-update response.
 */
namespace DM2ContentIndexingMsg
{
    public class AsyncTaskResp
    {
        public string error;
        public int errorCode;
        public SearchAndUpdateResp searchAndUpdateResp;
        public AsyncTaskState state;
        public string taskId;
    }
}
