/*
 * One error made of an integer code and a log message string.
 */
namespace JobManagerDataContract
{
    public class Error
    {
        public int errorCode;
        public string errLogMessage;
    }
}
