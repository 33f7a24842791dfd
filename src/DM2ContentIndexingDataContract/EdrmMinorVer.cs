/*
 * EDRM minor version with the single member _1, whose numeric value is 0, not 1.
 */
namespace DM2ContentIndexingDataContract
{
    public enum EdrmMinorVer
    {
        _1
    }
}
