/*
 * Declares three values: DM2 0, ADMIN_MODE 1 and RawQuery 2.
 */
namespace DM2ContentIndexingMsg
{
    public enum SearchMode
    {
        DM2,
        ADMIN_MODE,
        RawQuery
    }
}
