/*
 * Returns the started restores' data beside a list of errors.
 */
using System.Collections.Generic;

namespace CVGuiDataContract
{
    public class StartPowerRestoreResp
    {
        public List<ErrorInfo> errList;
        public List<StartPowerRestoreRespData> startPowerRestoreRespData;
    }
}
