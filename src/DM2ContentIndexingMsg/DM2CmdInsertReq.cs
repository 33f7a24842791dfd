using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdInsertReq
    {
        public List<string> actions;
        public DM2BasicCmdInfo basicInfo;
        public List<string> users;
    }
}
