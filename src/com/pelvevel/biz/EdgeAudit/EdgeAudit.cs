namespace com.pelvevel.biz.com.pelvevel.biz.EdgeAudit
{
    using global::com.pelvevel.biz.common;
    using global::com.pelvevel.biz.search;
    using DM2WebLib.Utils;

    /// <summary>
    /// Audit trail of edge operations: one record per finished operation, in the EdgeAudit log.
    /// </summary>
    public class EdgeAudit
    {
        public const string AUDIT_LOGGER_APP = "EdgeAudit";

        public void Write(EdgeOperationType opType, object edgeOperationRequest, object edgeOperationResponse)
        {
            LogUtil.getLogger(AUDIT_LOGGER_APP).DebugLvl("EdgeAudit:Write", 1, "Operation [{0}] request [{1}] response [{2}]",
                opType, utils.EncodeWrapper(edgeOperationRequest), utils.EncodeWrapper(edgeOperationResponse));
        }
    }
}
