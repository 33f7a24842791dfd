/*
 * Declares nine values numbered in written order, so Report is 0 and LegalHold 8.
 */
namespace DM2ContentIndexingMsg
{
    public enum GroupName
    {
        Report,
        clientGroup,
        All,
        ENTITIES,
        EntityExtraction,
        FILTER_COMMON,
        FILTER_EMAIL,
        FILTER_FILE,
        LegalHold
    }
}
