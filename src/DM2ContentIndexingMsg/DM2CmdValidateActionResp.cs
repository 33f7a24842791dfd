/*
 * Returns an overall error, per-parameter errors and a separate list of special parameters.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdValidateActionResp
    {
        public Error error;
        public List<DM2CmdValidateActionParamError> invalidParams;
        public List<DM2CmdParameter> specialParams;
    }
}
