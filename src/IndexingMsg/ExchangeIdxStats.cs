/*
 * Index statistics for one subclient, keyed by an unsigned id.
 */
namespace IndexingMsg
{
    public class ExchangeIdxStats
    {
        public ulong subclientId;
        public Stats stat;
    }
}
