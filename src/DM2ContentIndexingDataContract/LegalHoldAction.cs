/*
 * A legal hold action: a name, a storage policy id and an integer extended retention date.
 */
namespace DM2ContentIndexingDataContract
{
    public class LegalHoldAction
    {
        public int extendedRetentionDate;
        public int legalHoldSPId;
        public string legalHoldName;
    }
}
