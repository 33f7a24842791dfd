/*
 * A job id with one free-text parameter, as sent in a completion callback.
 */
namespace JobManagerMsg
{
    public class JobCompletionCallbackMsg
    {
        public long jobId;
        public string param;
    }
}
