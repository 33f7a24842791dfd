/*
 * File-monitoring settings of one application, identified by appId, held as a list.
 */
using System.Collections.Generic;

namespace WebReportMsg
{
    public class FileMonitoringParamsInfo
    {
        public int appId;
        public List<FileMonitoringParam> paramList;
    }
}
