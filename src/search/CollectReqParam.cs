
namespace com.pelvevel.biz.search
{
    /// <summary>
    /// One batch queued by the collect parser, together with the operation it applies and its
    /// position in the job.
    /// </summary>
    public class CollectReqParam
    {
        /// <summary>
        /// In process request
        /// </summary>
        public AppMsg.CVCentralIndexItemReq RequestObject;

        /// <summary>
        /// Operation name for the collect request
        /// </summary>
        public CollectOperation OperationName;

        /// <summary>
        /// Unique ID within same job
        /// </summary>
        public int RequestID;
    }
}
