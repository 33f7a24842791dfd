namespace DM2ContentIndexingMsg
{
    public class GD365Result
    {
        public string displayName;
        public string entityDisplayName;
        public string entityId;
        public string instanceDisplayName;
        public string instanceId;
    }
}
