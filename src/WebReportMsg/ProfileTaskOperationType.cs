/*
 * Operations on a profile task; ePeek and EDiscoveryTaskView share one value and compare equal.
 */
namespace WebReportMsg
{
    public enum ProfileTaskOperationType
    {
        ePeek = 0xdf,
        EDiscoveryTaskView = 0xdf,
        eDelete = 1,
        EDiscoveryTaskEdit = 2
    }
}
