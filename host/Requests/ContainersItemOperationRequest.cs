/*
 * Bundles the container item operation, its event operation and whether to add to the index into
 * one request body.
 */
using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of ContainerManagement.PerformContainerItemOperation.</summary>
    public class ContainersItemOperationRequest
    {
        public ContainerItemOpearationReq req;
        public EventOperation evntOperation;
        public bool addToIndex;
    }
}
