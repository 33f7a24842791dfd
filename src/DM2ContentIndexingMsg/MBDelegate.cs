/*
 * Groups a delegated mailbox name, a folder name list and a user GUID.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class MBDelegate
    {
        public string delegatedMailboxName;
        public List<string> folderNames;
        public string userGUID;
    }
}
