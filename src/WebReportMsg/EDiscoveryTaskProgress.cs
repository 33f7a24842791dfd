namespace WebReportMsg
{
    public enum EDiscoveryTaskProgress
    {
    }
}
