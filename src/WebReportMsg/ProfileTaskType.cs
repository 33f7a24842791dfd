/*
 * Kinds of profile task, from data processing to eDiscovery audit, valued 0 to 2.
 */
namespace WebReportMsg
{
    public enum ProfileTaskType
    {
        DATA_PROCESS = 0,
        EDiscoveryTask = 1,
        AUDIT_EDISCOVERY = 2
    }
}
