/*
 * Names the app type, subclient and index server client for reclamation.
 */
namespace IndexingMsg
{
    public class StartSpaceReclamationReq
    {
        public ulong appType;
        public int subclientId, indexServerClientId;
    }
}
