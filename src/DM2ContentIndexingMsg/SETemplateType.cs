/*
 * Declares two values: DATA_BLENDING 0 and SETT_ACTIVE 1.
 */
namespace DM2ContentIndexingMsg
{
    public enum SETemplateType
    {
        DATA_BLENDING,
        SETT_ACTIVE
    }
}
