/*
 * Identifies a client by type, id and client, display and host names, with a flag named for
 * whether the client name is set.
 */
namespace CvEntitiesMsg
{
    public class ClientEntity
    {
        public EntityType _type_;
        public int clientId;
        public string clientName, displayName, hostName;
        public bool isclientNameSet;
    }
}
