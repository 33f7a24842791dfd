/*
 * Numbers its two codes from 1, so the default zero has no name.
 */
namespace DM2ContentIndexingMsg
{
    public enum SEError
    {
        SEER_INVALID_DATA_SOURCE = 1,
        SEER_PERMISSION_DENIED
    }
}
