/*
 * Bundles a compliance run: the selected steps, the event operation, per-step options, integer
 * restore flags and a user id.
 */
namespace DM2ContentIndexingDataContract
{
    public class ComplianceDirector
    {
        public ComplianceSelection complianceSteps;
        public EventOperation eventOper;
        public ComplianceOptions options;
        public int restoreFlags;
        public string userId;
    }
}
