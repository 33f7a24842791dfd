/*
 * Insert is 0 and delete is 1, so an unset operation reads as insert.
 */
namespace IndexingMsg
{
    public enum ExchangeIdxLicensingStatsOp
    {
        INSERT = 0,
        DELETE = 1
    }
}
