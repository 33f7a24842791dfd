using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    public partial class CIServerImpl
    {
        /// <summary>The default servers for the data contract's site and search mode (the modes of the same names).</summary>
        public static List<CIServer> getDefaultCIServers(string userGuid, DM2ContentIndexingDataContract.SiteMode mode, DM2ContentIndexingDataContract.ComplianceSearchMode searchMode)
        {
            return getDefaultCIServers(userGuid, Enum.Parse<SiteMode>(mode.ToString()), Enum.Parse<ComplianceSearchMode>(searchMode.ToString()));
        }
    }
}
