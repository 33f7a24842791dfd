/*
 * An error: a log message, an integer code and one custom name-value map.
 */
namespace DM2ContentIndexingDataContract
{
    public class Error
    {
        public string errLogMessage;
        public int errorCode;
        public NameValueMap customMap;
    }
}
