/*
 * Defines a contract that takes an e-discovery browse request and returns the browse response. It
 * also declares event handler delegates, each pairing a sender with its own event-args type, and a
 * delegate that returns a role name as a string. The enums cover upgrade entity kinds, task modes,
 * download result-set column positions and configuration event types.
 */
namespace com.pelvevel.biz.Ediscovery {
    interface IEDiscoveryBrowseService
    {
        DM2ContentIndexingMsg.EDiscoveryBrowseResp Browse(DM2ContentIndexingMsg.EDiscoveryBrowseReq req);
    }
    public delegate void BrowseFSClientEventHandler(object sender, BrowseFSClientEventArgs args);
    public delegate void ConfigureEdgeDriveEventHandler(object sender, EdgeDriveEventArgs args);        
    public delegate void CreateSubclientEventHandler(object sender, CreateSubclientEventArgs args);
    public delegate void CreateBackupSetEventHandler(object sender, CreateBackupSetEventArgs args);
    public delegate void CreatePseudoClientEventHandler(object sender, CreateClientEventArgs args);
    public delegate void CreateUserEventHandler(object sender, UserEventArgs args);
    public delegate void DatacubeEventHandler(object sender, DatacubeEventArgs args);
    public delegate void DeleteEdiscoveryBackupSetEventHandler(object sender, EdiscoveryBackupSetDeleteEventArgs args);
    public delegate void DeleteUserEventHandler(object sender, UserDeleteEventArgs args);
    public delegate void DeleteSubclientEventHandler(object sender, DeleteSubclientEventArgs args);
    public delegate void DoBrowseEventHandler(object sender, BrowseCloudAppsEventArgs args);
    public delegate void GetPlanDetailEventHandler(object sender, PlanEventArgs args);
    public delegate string GetWebServerRoleNameDelegate();
    public enum UpgradeEntityType
    {
        INVENTORY,
        FS_DATASOURCE
    }
    /// <summary>
    /// RequestManager is fixed at 1, so ReviewPage is 2 and no member has value 0. An unset field
    /// of this type therefore matches neither name.
    /// </summary>
    internal enum TaskMode
    {
        RequestManager = 1,
        ReviewPage
    }
    /// <summary>
    /// Ordinals follow declaration order, from DownloadID = 0 to DestinationPath = 6.
    /// </summary>
    public enum DMDownloadResultSet_Columns
    {
        DownloadID,
        ResultSetID,
        AppType,
        Status,
        CreateTime,
        FileName,
        DestinationPath
    }
    /// <summary>
    /// Ordinals run from ConfigureNewDataSource = 0 to DeleteClient = 4.
    /// </summary>
    public enum EventType
    {
        ConfigureNewDataSource,
        SetArchivingProperties,
        ConfigureAnalyticsSchedule,
        ResetSubclientToCoreAssociation,
        DeleteClient
    }
}
