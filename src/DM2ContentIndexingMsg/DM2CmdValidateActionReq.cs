/*
 * Names an action and lists the parameter values to check.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdValidateActionReq
    {
        public string actionName;
        public List<DM2CmdParameter> paramValues;
    }
}
