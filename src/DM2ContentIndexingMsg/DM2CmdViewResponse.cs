/*
 * Returns one page of basic command info, errors and a total count.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdViewResponse
    {
        public List<DM2BasicCmdInfo> cmdList;
        public List<Error> errList;
        public int totalCount;
    }
}
