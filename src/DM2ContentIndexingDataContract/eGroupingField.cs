/*
 * Grouping fields; RESULT_SET is 0 and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum eGroupingField
    {
        RESULT_SET,
        message,
        thread
    }
}
