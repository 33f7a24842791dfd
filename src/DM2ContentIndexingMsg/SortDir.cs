/*
 * Declares two values: ASC is 0, the default, and DESC is 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum SortDir
    {
        ASC,
        DESC
    }
}
