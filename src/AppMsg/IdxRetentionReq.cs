/*
 * Asks for retention info by app type, index server, subclient, count and lastAssocId.
 */
namespace AppMsg
{
    public class IdxRetentionReq
    {
        public int appType;
        public int indexServerClientId;
        public int subclientId;
        public int count;
        public long lastAssocId;
    }
}
