/*
 * Names the storage policy entity used for data backup.
 */
namespace AppMsg
{
    public class StorageDevice
    {
        public CvEntitiesMsg.StoragePolicyEntity dataBackupStoragePolicy;
    }
}
