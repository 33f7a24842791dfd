/*
 * Describes one client by its integer id, name and host name.
 */
namespace DM2ContentIndexingDataContract
{
    public class ClientItem
    {
        public string clientHostName;
        public int id;
        public string name;
    }
}
