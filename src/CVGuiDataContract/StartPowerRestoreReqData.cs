/*
 * Describes one restore to start: commcell number, download id, restore type, a review set or
 * inbox target, the search request and the user GUID, plus flags for all items, folder restore and
 * restore by review set.
 */
namespace CVGuiDataContract
{
    public class StartPowerRestoreReqData
    {
        public bool allItemsRestored;
        public int commCellNo;
        public string downLoadId;
        public bool folderRestore;
        public bool restoreByRvwSet;
        public RestoreToInBoxReq restoreToInbox;
        public int restoreType;
        public string reviewSetId;
        public StartPowerRstSearchReq startPowerRequest;
        public string userGUID;
    }
}
