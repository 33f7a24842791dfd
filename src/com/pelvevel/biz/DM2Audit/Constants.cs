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
    }
}
