/*
 * Wraps a list of per-restore requests together with the site mode, extra name-value input and a
 * recall-based restore switch.
 */
using System.Collections.Generic;

namespace CVGuiDataContract
{
    public class StartPowerRestoreReq
    {
        public DM2ContentIndexingDataContract.NameValueMaps additionalInput;
        public Mode siteMode;
        public List<StartPowerRestoreReqData> startPowerRestoreReqData;
        public bool useRecallBasedRestore;
    }
}
