/*
 * Identifies a storage policy by its id only.
 */
namespace CvEntitiesMsg
{
    public class StoragePolicyEntity
    {
        public int storagePolicyId;
    }
}
