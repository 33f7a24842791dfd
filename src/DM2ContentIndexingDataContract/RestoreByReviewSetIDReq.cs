/*
 * Inputs for restoring by review set: user guid, source, destination and download containers,
 * download file name, grouping and int restore type.
 */
namespace DM2ContentIndexingDataContract
{
    public class RestoreByReviewSetIDReq
    {
        public string userGuid;
        public Container container;
        public Container destContainer;
        public Container downloadContainer;
        public string downloadFileName;
        public eGroupingField grouping;
        public int restoreType;
    }
}
