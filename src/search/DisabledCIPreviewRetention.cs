using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>Retention type 2: previews are disabled for the subclient, so every item loses its preview.</summary>
    public class DisabledCIPreviewRetention : CIPreviewRetention
    {
        public DisabledCIPreviewRetention(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer)
        {
        }

        protected override void AddRetentionQueries(CVCentralIndexItemReq req, List<string> queryList)
        {
        }
    }
}
