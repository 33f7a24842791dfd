/*
 * Wraps a list of full command records.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdInfoList
    {
        public List<DM2CmdInfo> cmds;
    }
}
