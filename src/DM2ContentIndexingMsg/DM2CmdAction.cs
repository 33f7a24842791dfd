/*
 * Names one action by integer id, name and aid string, with its parameter values.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdAction
    {
        public int actionId;
        public string actionName;
        public string aid;
        public List<DM2CmdParameter> paramValues;
    }
}
