/*
 * Names a D365 entity and its instance by id and display name.
 */
namespace DM2ContentIndexingDataContract
{
    public class D365Item
    {
        public string displayName;
        public string entityDisplayName;
        public string entityId;
        public string instanceDisplayName;
        public string instanceId;
    }
}
