/*
 * Identifies a backupset by its type, name and backupset, client, application and instance ids.
 */
namespace CvEntitiesMsg
{
    public class BackupSetEntity
    {
        public EntityType _type_;
        public int backupsetId, clientId, applicationId, instanceId;
        public string backupsetName;
    }
}
