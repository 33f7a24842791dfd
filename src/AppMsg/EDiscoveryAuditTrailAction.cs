/*
 * Audit trail actions enum; FoldersMarking is its only member, value 0.
 */
namespace AppMsg
{
    public enum EDiscoveryAuditTrailAction
    {
        FoldersMarking
    }
}
