/*
 * Returns an error code and message, a long job id and files text.
 */
namespace AppMsg
{
    public class EDiscoveryActionResp
    {
        public int errorCode;
        public string errorMsg;
        public long jobId;
        public string files;
    }
}
