namespace WebReportMsg
{
    public enum ProfileEntity
    {
    }
}
