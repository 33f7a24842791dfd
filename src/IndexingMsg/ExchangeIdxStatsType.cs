/*
 * Three request kinds numbered 0 to 2, with PER_SUBCLIENT as the default.
 */
namespace IndexingMsg
{
    public enum ExchangeIdxStatsType
    {
        PER_SUBCLIENT = 0,
        PER_MAILBOX = 1,
        LICENSING = 2
    }
}
