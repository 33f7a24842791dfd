/*
 * Mailbox statistics for a subclient, stamped with a collection time.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetOffice365MailboxIdxStats
    {
        public ulong subclientId;
        public ulong collectionTime;
        public List<MailboxStats> stats;
    }
}
