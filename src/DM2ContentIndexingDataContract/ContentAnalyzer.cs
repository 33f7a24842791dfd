/*
 * Identifies a content analyzer by URL, client id and cloud id.
 */
namespace DM2ContentIndexingDataContract
{
    public class ContentAnalyzer
    {
        public string caUrl;
        public int clientId;
        public int cloudId;
    }
}
