namespace WebReportMsg
{
    public enum ProfileTaskOperationType
    {
        ePeek = 0,
        EDiscoveryTaskView = 0,
        eDelete = 1,
        EDiscoveryTaskEdit = 2
    }
}
