/*
 * Pairs a download id string with a long job id.
 */
namespace DM2ContentIndexingMsg
{
    public class PostProcessDownloadReq
    {
        public string downloadId;
        public long jobId;
    }
}
