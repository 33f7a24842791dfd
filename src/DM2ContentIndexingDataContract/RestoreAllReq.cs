/*
 * Inputs for restoring everything from a search: source and download containers, filter, grouping,
 * download options, user, and raw int restoreType and status codes.
 */
namespace DM2ContentIndexingDataContract
{
    public class RestoreAllReq
    {
        public Container container;
        public string downLoadDesc;
        public Container downloadContainer;
        public ERetrieveAllContext eContext;
        public AdvancedFilter filter;
        public eGroupingField grouping;
        public DownloadOptions options;
        public int restoreType;
        public string searchRequest;
        public string srcDownLoadID;
        public int status;
        public UserInfo userInfo;
    }
}
