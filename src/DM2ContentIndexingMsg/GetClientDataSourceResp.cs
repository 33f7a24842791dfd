/*
 * Wraps a single audit server info value.
 */
namespace DM2ContentIndexingMsg
{
    public class GetClientDataSourceResp
    {
        public AuditServerInfo auditServerInfo;
    }
}
