/*
 * Subclient id plus a populate type, which is POPULATE_NORMAL when unset.
 */
namespace IndexingMsg
{
    public class TeamsIdxStatsReq
    {
        public ulong subclientId;
        public PopulateIdxStatsType type;
    }
}
