/*
 * Requests a download of a container's items with a description, grouping, integer restore type
 * and an insertPoerRstReq request.
 */
namespace DM2ContentIndexingDataContract
{
    public class DownLoadReq
    {
        public Container container;
        public string downLoadDesc;
        public eGroupingField grouping;
        public AddRetrieveItemsReq insertPoerRstReq;
        public int restoreType;
    }
}
