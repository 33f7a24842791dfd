namespace IndexingMsg
{
    public class TeamsIdxStatsReq
    {
        public int subclientId;
        public PopulateIdxStatsType type;
    }
}
