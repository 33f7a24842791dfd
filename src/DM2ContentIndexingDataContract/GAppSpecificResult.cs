/*
 * Holds the app-specific parts of a result: flags plus azureADItem, d365Item, eMail and teamsItem
 * records.
 */
namespace DM2ContentIndexingDataContract
{
    public class GAppSpecificResult
    {
        public AppSpecificFlags appSpecificFlags;
        public IdxMetadataMsg.AzureADDataV2 azureADItem;
        public D365Item d365Item;
        public GEMailResult eMail;
        public IdxMetadataMsg.TeamsData teamsItem;
    }
}
