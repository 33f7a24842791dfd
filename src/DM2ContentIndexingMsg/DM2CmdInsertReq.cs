/*
 * Holds basic info, actions and target users, the same as DM2CmdInfo without runs or an error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdInsertReq
    {
        public List<DM2CmdAction> actions;
        public DM2BasicCmdInfo basicInfo;
        public List<DM2CmdTarget> users;
    }
}
