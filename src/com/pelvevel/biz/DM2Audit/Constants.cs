namespace com.pelvevel.biz.DM2Audit
{
    public static class Constants
    {
        // Message codes of the arguments an audit record carries.
        public enum AuditMsgCodes
        {
            SEARCH_NUM_ITEM_DELETED = 1,
            SEARCH_CASENAME,
            SEARCH_CASE_CASENAME
        }

        // Operation codes of audit records.
        public enum AuditOperations
        {
            AUD_DM2_DELETE_OP = 1,
            AUD_DM2_COMPLIANCE_SEARCH_OP,
            AUD_DM2_CASE_CREATE,
            AUD_DM2_CASE_MODIFY,
            AUD_DM2_CASE_DELETE
        }
    }
}
