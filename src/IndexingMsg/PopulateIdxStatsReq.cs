/*
 * App type with an is...Set bool, plus a list of stats requests.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class PopulateIdxStatsReq
    {
        public int appType;
        public bool isappTypeSet;
        public List<TeamsIdxStatsReq> teamsIdxStatsReq;
    }
}
