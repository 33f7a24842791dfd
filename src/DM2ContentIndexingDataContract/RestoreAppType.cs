/*
 * Restore application kinds; NON_WBA is 0 and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum RestoreAppType
    {
        NON_WBA,
        WBA
    }
}
