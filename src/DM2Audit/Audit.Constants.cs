/*
 * Adds to the partial Audit class a two-argument performRestoreAudit overload and the numeric
 * codes for audit operations.
 */
namespace com.pelvevel.biz.DM2Audit
{
    public partial class Audit
    {
        /// <summary>
        /// Forwards to the three-argument overload, passing 0 as the third argument.
        /// </summary>
        public void performRestoreAudit(string userGuid, long totalItems) => performRestoreAudit(userGuid, totalItems, 0);

        public static class Constants
        {
            // Operation codes of audit records.
            public enum AuditOperations
            {
                /// <summary>
                /// Starting the list at 1 makes the codes that follow run from 2 to 5 in
                /// declaration order.
                /// </summary>
                AUD_DM2_DELETE_OP = 1,
                AUD_DM2_COMPLIANCE_SEARCH_OP,
                AUD_DM2_CASE_CREATE,
                AUD_DM2_CASE_MODIFY,
                AUD_DM2_CASE_DELETE
            }
        }
    }
}
