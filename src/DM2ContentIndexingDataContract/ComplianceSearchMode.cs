/*
 * Names the two compliance search modes; INDEX_CATALOGUE is zero, so it is the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum ComplianceSearchMode
    {
        INDEX_CATALOGUE,
        CaseManager
    }
}
