namespace WebReportMsg
{
    public enum ProfileTaskStatus
    {
    }
}
