namespace DM2ContentIndexingMsg
{
    public class GAppSpecificResult
    {
        public global::IdxMetadataMsg.AzureADDataV2 azureADItem;
        public GAppSpecificFlags appSpecificFlags;
        public GEMailResult eMail;
        public global::IdxMetadataMsg.TeamsData teamsItem;
        public GD365Result d365Item;
    }
}
