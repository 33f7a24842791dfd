namespace IndexingMsg
{
    public enum ExchangeIdxLicensingStatsOp
    {
        INSERT = 1,
        DELETE = 2
    }
}
