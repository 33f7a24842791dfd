/*
 * Two populate modes, with POPULATE_NORMAL at 0 and so the default.
 */
namespace IndexingMsg
{
    public enum PopulateIdxStatsType
    {
        POPULATE_NORMAL = 0,
        POPULATE_O365TEAMS_SC = 1
    }
}
