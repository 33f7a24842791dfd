/*
 * Identifies content by app type, client, instance, backup set and subclient ids, with a name,
 * display name and an mbGuid string.
 */
namespace DM2ContentIndexingDataContract
{
    public class Contents
    {
        public int appTypeId;
        public int backupSetId;
        public int clientId;
        public string displayName;
        public int instanceId;
        public string mbGuid;
        public string name;
        public int subclientId;
    }
}
