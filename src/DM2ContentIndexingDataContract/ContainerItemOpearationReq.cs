/*
 * Carries one item operation on a container: the operation type and what it acts on, the target
 * and originating containers, the items as results, downloads, search queries or a request string,
 * and tag changes. An unset operationType reads as UNKNOWN, and operationOn as container, both
 * zero.
 */
namespace DM2ContentIndexingDataContract
{
    public class ContainerItemOpearationReq
    {
        public Container container;
        public GDownLoadItems downloadItems;
        public AdvancedFilter filter;
        public bool isCompliancePolicy;
        public int jobId;
        public ContainerItemOpOn operationOn;
        public ContainerItemOpType operationType;
        public Container orgContainer;
        public string queryId;
        public GResultItems resultItems;
        public SearchQueries searchQueries;
        public string searchRequest;
        public Tag tag;
        public TagModifyRequest tagModifyRequest;
        public UserInfo userInfo;
    }
}
