// Stand-in for the management server's case-manager tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmCaseManager
    {
        /// <summary>The index servers of the cloud that holds the case's index (case rows: caseId, cloudId).</summary>
        public List<DM2ContentIndexingMsg.CIServer> getCIEngineForCaseSearch(int caseId)
        {
            int cloudId = WebDbStore.IntValue("case", "cloudId", "caseId", caseId);
            return new dmFastServer().getEngineInfoByRole(0, null, null, cloudId);
        }
    }
}
