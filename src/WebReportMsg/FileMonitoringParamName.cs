namespace WebReportMsg
{
    public enum FileMonitoringParamName
    {
        fmEnabled = 1,
        fmDataSourceState = 2
    }
}
