/*
 * Declares an enum whose single member, HandleAuditRequest, has the value 0.
 */
namespace com.pelvevel.biz.DM2Audit
{
    public enum UniversalApisRegistry
    {
        HandleAuditRequest
    }
}
