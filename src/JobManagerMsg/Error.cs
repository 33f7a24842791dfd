/*
 * An error given as a numeric code with its message for the log.
 */
namespace JobManagerMsg
{
    public class Error
    {
        public int errorCode;
        public string errLogMessage;
    }
}
