namespace WebReportMsg
{
    public enum ProfileTaskType
    {
    }
}
