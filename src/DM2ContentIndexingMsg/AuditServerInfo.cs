namespace DM2ContentIndexingMsg
{
    public class AuditServerInfo
    {
        public string auditCoreName;
        public global::CvEntitiesMsg.ClientEntity client;
        public int cloudId;
        public string auditURL;
    }
}
