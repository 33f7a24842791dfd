/*
 * Flags which compliance steps to run, one boolean per step, all false by default.
 */
namespace DM2ContentIndexingDataContract
{
    public class ComplianceSelection
    {
        public bool legalHold;
        public bool moss;
        public bool referenceCopy;
        public bool restoreToResultSet;
        public bool search;
        public bool tag;
    }
}
