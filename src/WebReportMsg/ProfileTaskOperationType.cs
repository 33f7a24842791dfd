namespace WebReportMsg
{
    public enum ProfileTaskOperationType
    {
        ePeek = 1,
        EDiscoveryTaskView = 1,
        eDelete = 2,
        EDiscoveryTaskEdit = 3
    }
}
