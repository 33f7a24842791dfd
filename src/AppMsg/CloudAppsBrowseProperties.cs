namespace AppMsg
{
    /// <summary>
    /// Pairs an instance entity with its cloud apps instance properties.
    /// </summary>
    public class CloudAppsBrowseProperties
    {
        public CvEntitiesMsg.InstanceEntity instance;
        public CloudAppsInstance cloudAppInstanceProps;
    }
}
