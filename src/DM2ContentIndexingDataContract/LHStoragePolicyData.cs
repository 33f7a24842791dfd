/*
 * Legal hold storage policy fields, all strings, the id and default retention days included.
 */
namespace DM2ContentIndexingDataContract
{
    public class LHStoragePolicyData
    {
        public string LHDefRetentionDays;
        public string LHSPName;
        public string LegalHoldSPID;
    }
}
