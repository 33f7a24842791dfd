/*
 * Asks for the metadata of result items in a container for a user, with shared entities.
 */
namespace DM2ContentIndexingDataContract
{
    public class GetResultItemsMetaDataReq
    {
        public Container currentContainer;
        public GResultItems input;
        public GResultItemMetaData sharedEntities;
        public string userGuid;
    }
}
