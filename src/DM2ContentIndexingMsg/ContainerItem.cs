/*
 * Holds a container's ID and name, both as strings.
 */
namespace DM2ContentIndexingMsg
{
    public class ContainerItem
    {
        public string ContainerID;
        public string ContainerName;
    }
}
