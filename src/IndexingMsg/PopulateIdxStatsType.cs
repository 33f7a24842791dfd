namespace IndexingMsg
{
    public enum PopulateIdxStatsType
    {
    }
}
