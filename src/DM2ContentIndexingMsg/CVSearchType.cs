/*
 * Lists twenty-one search kinds whose implicit values run from 0 to 20 in declaration order, so
 * inserting or reordering members shifts every later number.
 */
namespace DM2ContentIndexingMsg
{
    public enum CVSearchType
    {
        ALL_TYPE,
        APP_ALL,
        APP_EMAIL,
        APP_FS,
        CT_ANALYTICS,
        CT_DISCOVERY,
        CT_SEARCH,
        EMAIL,
        FILE,
        FILE_SYSTEM,
        FSARCHIVE,
        /// <summary>
        /// Distinct from FILE: File is 11 and FILE is 8.
        /// </summary>
        File,
        MAILARCHIVE,
        MAIL_SYSTEM,
        Msg,
        NOTIFICATION_SEARCH,
        SEARCH_COMMON,
        SEARCH_EML,
        SEARCH_FSAR,
        eSEARCH_TYPE_ARCHIVE,
        eSEARCH_TYPE_ONLINE
    }
}
