/*
 * Pairs a log level with a log mode for web service logging.
 */
namespace DM2ContentIndexingDataContract
{
    public class SetWebServiceLogging
    {
        public WebServiceLogLevel logLevel;
        public WebServiceLogMode logMode;
    }
}
