using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetOffice365MailboxIdxStats
    {
        public int subclientId;
        public ulong collectionTime;
        public List<MailboxStats> stats;
    }
}
