using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search
{
    /// <summary>Retention type 0: previews follow the data, so items already aged out lose theirs.</summary>
    public class DataCIPreviewRetention : CIPreviewRetention
    {
        public DataCIPreviewRetention(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer)
        {
        }

        protected override void AddRetentionQueries(CVCentralIndexItemReq req, List<string> queryList)
        {
            queryList.Add(QueryLayer.BuildQuery("IS_VISIBLE", "FALSE", QueryOperator.AND, false, false));
        }
    }
}
