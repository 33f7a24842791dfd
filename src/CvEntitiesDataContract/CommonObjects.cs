namespace Pelvevel.Modules.Core.Management.Contracts.CommonObjects
{
    /// <summary>The entity type the backed-up crawl job names by the contracts' full namespace: CvEntitiesDataContract's.</summary>
    public static class EntityType
    {
        public const CvEntitiesDataContract.EntityType CLIENT = CvEntitiesDataContract.EntityType.CLIENT;
    }
}
