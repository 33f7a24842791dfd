/*
 * Per-mailbox size and indexed counts, keyed by a GUID string.
 */
namespace IndexingMsg
{
    public class MailboxStats
    {
        public string mbxGUID;
        public long size, itemsIndexed, itemsContentIndexed;
    }
}
