using System.Collections.Generic;

namespace WebReportMsg
{
    public class CommcellProfileResp
    {
        public CVGuiMsg.GenericResp msg;
        public List<CommcellProfileTask> tasks;
    }
}
