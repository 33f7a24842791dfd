/*
 * Says what a container item operation acts on; container is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum ContainerItemOpOn
    {
        container,
        OPERATION_ON_ALL_ITEMS_IN_CONTAINER,
        AllItemsParentFolderOnly
    }
}
