/*
 * Requests one analysis option on a container given by id.
 */
namespace DM2ContentIndexingMsg
{
    public class AnalyzeDataReq
    {
        public AnalyzeDataOptions analyzeDataOption;
        public int containerId;
    }
}
