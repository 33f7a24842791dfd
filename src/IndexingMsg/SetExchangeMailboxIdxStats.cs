/*
 * Mailbox statistics for one client and subclient, stamped with an unsigned collection time.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetExchangeMailboxIdxStats
    {
        public ulong clientId, collectionTime;
        public ulong subclientId;
        public List<MailboxStats> stats;
    }
}
