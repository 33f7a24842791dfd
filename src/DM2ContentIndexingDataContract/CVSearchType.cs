/*
 * Lists the search types a galaxy filter can carry; FILE_SYSTEM is zero and so is the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum CVSearchType
    {
        FILE_SYSTEM,
        ALL_TYPE,
        EMAIL,
        FILE,
        MAIL_SYSTEM,
        NOTIFICATION_SEARCH
    }
}
