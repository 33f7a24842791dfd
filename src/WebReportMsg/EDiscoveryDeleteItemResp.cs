/*
 * Reply to an eDiscovery item delete: an error code and its message.
 */
namespace WebReportMsg
{
    public class EDiscoveryDeleteItemResp
    {
        public int errorCode;
        public string errorMessage;
    }
}
