/*
 * Fourteen job kinds numbered implicitly from 0 to 13 by order, so inserting or reordering a
 * member shifts every value after it.
 */
namespace JobManagerDataContract
{
    public enum EJobType
    {
        BACKUP_EXCHANGE_MAILBOX_BY_ONEPASS,
        CloudBackup,
        CloudBrowse,
        CONTENT_INDEXING,
        DATAAGING,
        DATA_BACKUP_EXCHANGE_MAILBOX_BY_REFERENCE_COPY,
        DbBackupJob,
        DbBrowseJob,
        DbDataAgingJob,
        EACM_PST_CRAWL_TYPE,
        Email_Index_New,
        PIT_EMAIL_XML_DOWNLOAD,
        RESTORE,
        sdrDataReadJob
    }
}
