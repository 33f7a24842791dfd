/*
 * Pairs a CvEntitiesMsg SubClientEntity with a CIServers collection.
 */
namespace DM2ContentIndexingMsg
{
    public class SubClientIdxServerInfo
    {
        public global::CvEntitiesMsg.SubClientEntity appId;
        public CIServers indexServers;
    }
}
