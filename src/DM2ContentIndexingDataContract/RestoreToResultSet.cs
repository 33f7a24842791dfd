/*
 * Identifies where a restore's results go: container and download container as guid and id pairs,
 * filter, result set name and source download id.
 */
namespace DM2ContentIndexingDataContract
{
    public class RestoreToResultSet
    {
        public string containerGuid;
        public int containerId;
        public string downLoadDesc;
        public string downloadContainerGuid;
        public int downloadContainerId;
        public AdvancedFilter filter;
        public string resultsetName;
        public string sourceDownloadId;
    }
}
