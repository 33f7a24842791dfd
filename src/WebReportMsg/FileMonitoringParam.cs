/*
 * One file-monitoring setting: which setting it is, with its value as text.
 */
namespace WebReportMsg
{
    public class FileMonitoringParam
    {
        public FileMonitoringParamName paramName;
        public string value;
    }
}
