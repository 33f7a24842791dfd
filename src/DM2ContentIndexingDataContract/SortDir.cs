/*
 * Sort directions; ASC is 0 and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum SortDir
    {
        ASC,
        DESC
    }
}
