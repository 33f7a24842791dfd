namespace WebReportMsg
{
    public enum ProfileTaskType
    {
        DATA_PROCESS = 1,
        EDiscoveryTask = 2,
        AUDIT_EDISCOVERY = 3
    }
}
