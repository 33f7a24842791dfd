/*
 * A profile task: its task info and a list of properties.
 */
using System.Collections.Generic;

namespace WebReportMsg
{
    public class CommcellProfileTask
    {
        public ProfileTaskInfo taskInfo;
        public List<ProfileTaskProp> taskProps;
    }
}
