/*
 * Holds a full command: basic info, actions, target users, past runs and an error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdInfo
    {
        public List<DM2CmdAction> actions;
        public DM2BasicCmdInfo basicInfo;
        public Error error;
        public List<DM2CmdRunInfo> runs;
        public List<DM2CmdTarget> users;
    }
}
