/*
 * Numbers bulk restore kinds explicitly from 1 to 7, so no member has the default value 0.
 */
namespace DM2ContentIndexingDataContract
{
    public enum BulkRestoreType
    {
        RESTORE_TYPE_FILE = 1,
        RESTORE_TYPE_ZIP = 2,
        RESTORE_TYPE_PST = 3,
        RESTORE_TYPE_INBOX_OR_WEBSERVER = 4,
        RESTORE_TYPE_NSF = 5,
        MULTI_FILE_DOWNLOAD = 6,
        RESTORE_TYPE_PDF = 7
    }
}
