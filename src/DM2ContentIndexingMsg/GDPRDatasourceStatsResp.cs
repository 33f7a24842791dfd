using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GDPRDatasourceStatsResp
    {
        public GetCollectionsResp statusResp;
        public int totalCount;
    }
}
