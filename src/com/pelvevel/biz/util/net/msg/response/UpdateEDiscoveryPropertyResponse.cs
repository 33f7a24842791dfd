/*
 * Holds an error code, an HTTP status code and a log message for a property update.
 */
namespace com.pelvevel.biz.util.net.msg.response
{
    public class UpdateEDiscoveryPropertyResponse
    {
        public int errorCode;
        public int httpCode;
        public string errLogMessage;
    }
}
