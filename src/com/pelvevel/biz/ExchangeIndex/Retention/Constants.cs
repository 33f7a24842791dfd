/*
 * Holds mailbox count structs and retention enums.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    public struct MailboxCount
    {
        public long validCount;
        public long agedCount;
        public long totalCount;
    }

    public struct MbxValidAndAgedCnt
    {
        public long validCount;
        public long agedCountBefore;
        public long agedCountAfter;
    }

    /// <summary>
    /// Values are explicit and not in declaration order: ALL 0, EMAIL 2, FOLDER 4 and MAILBOX 5.
    /// Values 1 and 3 have no name.
    /// </summary>
    public enum DocumentType
    {
        ALL = 0,
        MAILBOX = 5,
        FOLDER = 4,
        EMAIL = 2
    }

    /// <summary>
    /// Nonzero values are distinct bits, so they can be OR-combined; for example,
    /// EXCHANGE_RETENTION_TAGS | AIP_RETENTION_TAGS is 0x000A.
    /// </summary>
    public enum AdvacnedRetentionType
    {
        NONE				 = 0x0000,
        EXCHANGE_RETENTION_TAGS = 0x0002,
        FOLDER_BASED_RETENTION = 0x0004, 
        AIP_RETENTION_TAGS = 0x0008,
    }
}
