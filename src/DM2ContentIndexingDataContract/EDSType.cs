/*
 * Has a single type, Search, valued zero.
 */
namespace DM2ContentIndexingDataContract
{
    public enum EDSType
    {
        Search
    }
}
