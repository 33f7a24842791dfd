namespace com.pelvevel.biz.container.core
{
    using DM2WebDB;

    using DBBaseClassPlatform;

    using DM2ContentIndexingDataContract;

    /// <summary>
    /// A container aware operation base class, knows the container DB columns and expose containerItems as properties
    /// </summary>
    public interface IContainerOperation : IOperation
    {
        #region Properties

        /// <summary>
        /// Required for Object ownership handling in service layer
        /// </summary>
        SiteMode CurrentSiteMode { get; set; }

        /// <summary>
        /// Event context carried with each container operation.
        /// </summary>
        EventOperation eventOperation { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Adds items with their content; AddItemsMetadataOnly adds only the metadata.
        /// </summary>
        GenericResp AddITems(ContainerItemOpearationReq addItemReq);

        GenericResp AddItemsMetadataOnly(ContainerItemOpearationReq addItemReq);

        GenericResp DeleteItems(ContainerItemOpearationReq deleteItemReq);

        GetContainerItemResp GetItems(GetContainerItemReq pagingContainerReq);

        /// <summary>
        /// Get the container items based on container guid and entity type
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        CVSearchResp GetItems(CVSearchReq request);
        GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq);

        /// <summary>
        /// Deletes container items named by a deletion request, as opposed to DeleteItems, which
        /// takes an item operation request.
        /// </summary>
        GenericResp DeleteContainerItems(ContainerDeleteRequest deletionReq);

        /// <summary>
        /// Checks whether the user has the given access type on the container for that entity type.
        /// </summary>
        bool checkContainerAcces(string userGuid, int containerId, int entityType, dmContainer.Container_Access accessType);

        GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(GetUserAndGroupListForSharingReq req);
        GenericResp setSharedObjectsOnEntity(UpdateShareCapabilitiesOperationReq req);

        GetAllUserAndGroupListResp getUserAndUserGroupsForSharing(GetAllUserAndGroupListReq req, SiteMode mode);

        /// <summary>
        /// Number of entities of the given type visible to the user.
        /// </summary>
        int GetCount(int entityType, string userGuid);

        GetContainerItemResp GetEntityItems(GetContainerItemReq pagingContainerReq);
        #endregion
    }
}
