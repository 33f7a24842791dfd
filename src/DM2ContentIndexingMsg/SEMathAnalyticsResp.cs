/*
 * Pairs one Error with a message string.
 */
namespace DM2ContentIndexingMsg
{
    public class SEMathAnalyticsResp
    {
        public Error error;
        public string msg;
    }
}
