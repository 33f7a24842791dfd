/*
 * Identifies an instance by its instance, client and application ids and its name.
 */
namespace CvEntitiesMsg
{
    public class InstanceEntity
    {
        public int instanceId, clientId, applicationId;
        public string instanceName;
    }
}
