namespace CvEntitiesMsg
{
    public class BackupSetEntity
    {
        public EntityType _type_;
        public int backupsetId, clientId, applicationId;
        public string backupsetName;
    }
}
