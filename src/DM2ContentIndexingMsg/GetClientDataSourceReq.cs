/*
 * Identifies a client by id, plus a subclient entity.
 */
namespace DM2ContentIndexingMsg
{
    public class GetClientDataSourceReq
    {
        public int clientId;
        public global::CvEntitiesMsg.SubClientEntity subcliententity;
    }
}
