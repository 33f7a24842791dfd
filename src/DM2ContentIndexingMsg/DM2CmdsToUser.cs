/*
 * Sends command details to target users, with an owner GUID and a forceADLookup flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DM2CmdsToUser
    {
        public List<DM2CmdDetail> commands;
        public bool forceADLookup;
        public string ownerGuid;
        public List<DM2CmdTarget> users;
    }
}
