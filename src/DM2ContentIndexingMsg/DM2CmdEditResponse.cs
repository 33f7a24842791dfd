/*
 * Returns basic command info, target users and an error; actions is typed as search group data,
 * not a DM2CmdAction list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdEditResponse
    {
        public GetAdvanceSearchGroupDataResp actions;
        public DM2BasicCmdInfo basicInfo;
        public Error error;
        public List<DM2CmdTarget> users;
    }
}
