/*
 * Describes a legal hold: a string id and an integer id, name, description, owner type, user id,
 * long create and modified times, retention period and date, storage policy, email ids, unsigned
 * attribute and backupset id, and integer isReferenceCopy and retainReviewSet values.
 */
namespace DM2ContentIndexingDataContract
{
    public class LegalHold
    {
        public uint attribute;
        public uint backupsetId;
        public long createTime;
        public string description;
        public string emailIds;
        public string id;
        public int isReferenceCopy;
        public int legalHoldId;
        public DM2OwnerType legalHoldOwnerType;
        public long modifiedTime;
        public string name;
        public int retainReviewSet;
        public string retentionDate;
        public int retentionPeriod;
        public int storagePolicy;
        public string userId;
    }
}
