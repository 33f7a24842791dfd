/*
 * Names of the file-monitoring settings: the enabled state and the data-source state.
 */
namespace WebReportMsg
{
    public enum FileMonitoringParamName
    {
        fmEnabled = 0,
        fmDataSourceState = 1
    }
}
