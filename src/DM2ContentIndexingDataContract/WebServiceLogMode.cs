/*
 * Log modes with ConsoleLogger as the single member.
 */
namespace DM2ContentIndexingDataContract
{
    public enum WebServiceLogMode
    {
        ConsoleLogger
    }
}
