using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetExchangeMailboxIdxStats
    {
        public ulong clientId, collectionTime;
        public int subclientId;
        public List<MailboxStats> stats;
    }
}
