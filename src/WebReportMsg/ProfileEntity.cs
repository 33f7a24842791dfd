namespace WebReportMsg
{
    public enum ProfileEntity
    {
        TASK = 1,
        PROFILETASK = 1,
        ePROF_TASK = 1,
        Task = 1,
        EDISCOVERY = 2
    }
}
