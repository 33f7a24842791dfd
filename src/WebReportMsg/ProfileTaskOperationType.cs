namespace WebReportMsg
{
    public enum ProfileTaskOperationType
    {
    }
}
