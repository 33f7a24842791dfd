namespace IndexingMsg
{
    public class StartSpaceReclamationReq
    {
        public int appType, subclientId, indexServerClientId;
    }
}
