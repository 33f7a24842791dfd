namespace IndexingMsg
{
    public enum ExchangeIdxStatsType
    {
    }
}
