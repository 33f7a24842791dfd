/*
 * Describes a container by id, GUID string, name, cloud id, integer attribute and owner.
 */
namespace DM2ContentIndexingMsg
{
    public class Container
    {
        public int attribute;
        public int cloudId;
        public string containerGuid;
        public int containerId;
        public string containerName;
        public UserInfo ownerInfo;
    }
}
