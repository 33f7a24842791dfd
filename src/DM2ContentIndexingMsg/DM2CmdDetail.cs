/*
 * Describes one command run: action and command id as strings, run id, modified time as a string,
 * parameter values and other runs.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdDetail
    {
        public string action;
        public string commandId;
        public string modifiedTime;
        public List<DM2CmdRunInfo> otherRuns;
        public List<DM2CmdParameter> paramValues;
        public int runid;
    }
}
