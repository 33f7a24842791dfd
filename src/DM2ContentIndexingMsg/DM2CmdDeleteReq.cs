/*
 * Carries a list of integer command ids, which is null until assigned.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdDeleteReq
    {
        public List<int> commandIds;
    }
}
