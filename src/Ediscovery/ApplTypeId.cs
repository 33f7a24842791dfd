/*
 * Application type ids: exchange database is 0, mailbox archiver is 1.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum ApplTypeId
    {
        EXCHANGE_DATABASE,
        MAILBOX_ARCHIVER
    }
}
