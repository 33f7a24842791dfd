/*
 * Pairs a CvEntitiesMsg ClientEntity with an int port number.
 */
namespace DM2ContentIndexingMsg
{
    public class SEDataSourceRouteNode
    {
        public global::CvEntitiesMsg.ClientEntity clientEntity;
        public int portNumber;
    }
}
