namespace AppMsg
{
    /// <summary>
    /// Request naming a storage policy entity and a role name.
    /// </summary>
    public class AdvancedIndexingPreProcessRequestEx
    {
        public CvEntitiesMsg.StoragePolicyEntity storagePolicy;
        public string roleName;
    }
}
