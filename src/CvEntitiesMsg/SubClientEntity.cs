/*
 * Identifies a subclient by its own, client, application, backupset and instance ids, along with
 * its client, subclient and backupset names.
 */
namespace CvEntitiesMsg
{
    public class SubClientEntity
    {
        public EntityType _type_;
        public int subclientId, clientId, applicationId, backupsetId, instanceId;
        public string clientName, subclientName, backupsetName;
    }
}
