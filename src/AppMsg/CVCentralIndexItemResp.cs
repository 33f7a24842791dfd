using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Response with transaction id, modified collect path, progress status, error and the index
    /// items.
    /// </summary>
    public class CVCentralIndexItemResp
    {
        public string transactionID;
        public string modifiedCollectPath;
        public ProgressStatus progressStatus;
        public GenericResp error;
        public List<CVCentralIndexItem> indexItems;
    }
}
