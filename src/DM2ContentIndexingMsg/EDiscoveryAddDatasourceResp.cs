using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryAddDatasourceResp
    {
        public GetCollectionsResp statusResp;
    }
}
