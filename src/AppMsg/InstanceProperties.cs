/*
 * Pairs an instance entity with its cloud apps instance.
 */
namespace AppMsg
{
    public class InstanceProperties
    {
        public CloudAppsInstance cloudAppsInstance;
        public CvEntitiesMsg.InstanceEntity instance;
    }
}
