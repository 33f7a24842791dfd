/*
 * A profile reply: a generic response and the profile tasks.
 */
using System.Collections.Generic;

namespace WebReportMsg
{
    public class CommcellProfileResp
    {
        public AppMsg.GenericResp msg;
        public List<CommcellProfileTask> tasks;
    }
}
