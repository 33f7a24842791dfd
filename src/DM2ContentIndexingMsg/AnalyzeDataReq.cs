namespace DM2ContentIndexingMsg
{
    public class AnalyzeDataReq
    {
        public string analyzeDataOption;
        public int containerId;
    }
}
