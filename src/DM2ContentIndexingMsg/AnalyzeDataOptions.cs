/*
 * Analysis options; CONVERSATION_DATA is 0 and the default.
 */
namespace DM2ContentIndexingMsg
{
    public enum AnalyzeDataOptions
    {
        CONVERSATION_DATA,
        EMAIL_NETWORK_DATA
    }
}
