/*
 * Restore states with fixed codes 2 and 4; zero, the default, names no member.
 */
namespace DM2ContentIndexingDataContract
{
    public enum eRestoreState
    {
        ERSTATUS_COPIED = 2,
        ERSTCOMPLETED_OK = 4
    }
}
