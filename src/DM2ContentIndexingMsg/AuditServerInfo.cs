/*
 * An audit core name and URL, with the client entity and cloud id.
 */
namespace DM2ContentIndexingMsg
{
    public class AuditServerInfo
    {
        public string auditCoreName;
        public string auditURL;
        public global::CvEntitiesMsg.ClientEntity client;
        public int cloudId;
    }
}
