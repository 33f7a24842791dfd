using System;
using System.Linq;



namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Carries the user id for a sync web folder request. The handler sets configureResp, which
    /// stays null until then.
    /// </summary>
    public class EdgeDriveEventArgs : EventArgs
    {
        public int UserId { get; private set; }
        /// <summary>
        /// The lower-case name is used as it stands by consumers, so renaming it breaks them.
        /// </summary>
        public AppMsg.CreateSyncWebFolderResp configureResp { get; set; }

        public EdgeDriveEventArgs(int userId)
        {
            UserId = userId;
        }
    }

    /// <summary>
    /// Carries a user request as XML. The handler returns its answer through UserResponseXml, which
    /// stays null if nothing handles it.
    /// </summary>
    public class UserEventArgs : EventArgs
    {
        public string UserRequestXml { get; private set; }

        /// <summary>
        /// This is the result of the user callback
        /// </summary>
        public string UserResponseXml { get; set; }

        public UserEventArgs(string requestXml)
        {
            UserRequestXml = requestXml;
        }
    }

    /// <summary>
    /// Carries a pseudo-client creation request. CreateClientResponse stays null until a handler
    /// fills it.
    /// </summary>
    public class CreateClientEventArgs : EventArgs
    {
        /// <summary>
        /// Request that would be used to create a client
        /// </summary>
        public AppMsg.CreatePseudoClientRequest ConfigRequest { get; private set; }

        /// <summary>
        /// Create Client response xml that is passed back from the consumer of the callback
        /// </summary>
        public string CreateClientResponse { get; set; }

        public CreateClientEventArgs(AppMsg.CreatePseudoClientRequest inputRequest)
        {
            ConfigRequest = inputRequest;
        }
    }




    /// <summary>
    /// Carries a plan lookup. The handler sets PlanResponse on success or PlanError on failure.
    /// </summary>
    public class PlanEventArgs : EventArgs
    {
        public int UserId { get; private set; }
        public int LocaleId { get; private set; }
        public int PlanId { get; private set; }
        public ApiMsg.PlanType PlanType { get; private set; }

        public ApiMsg.PlanSubtype PlanSubType { get; private set; }

        /// <summary>
        /// The constructor always overwrites this default, so it only shows the intended common
        /// case.
        /// </summary>
        public ApiMsg.PlanClass PlanClass { get; private set; } = ApiMsg.PlanClass.STORAGE_POLICY;

        /// <summary>
        /// The constructor always overwrites this default as well.
        /// </summary>
        public AppMsg.ListPropertyLevels Level { get; private set; } = AppMsg.ListPropertyLevels.UserGroup;

        /// <summary>
        /// Both results start as null. Callers should check which of the two was set.
        /// </summary>
        public ApiMsg.PlanInfo PlanResponse { get; set; }
        public ApiMsg.GenericResp PlanError { get; set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <param name="planId"></param>
        /// <param name="planType"></param>
        /// <param name="planSubtype"></param>
        /// <param name="listPropertyLevels"></param>
        public PlanEventArgs(int userId, int localeId, int planId, ApiMsg.PlanClass planClass, ApiMsg.PlanType planType, ApiMsg.PlanSubtype planSubtype, AppMsg.ListPropertyLevels listPropertyLevels)
        {
            UserId = userId;
            LocaleId = localeId;
            PlanId = planId;
            PlanClass = planClass;
            PlanType = planType;
            PlanSubType = planSubtype;
            Level = listPropertyLevels;
        }
    }

    /// <summary>
    /// Carries a machine or NAS browse request. The handler returns its answer as a string in
    /// MachineResp.
    /// </summary>
    public class BrowseFSClientEventArgs : EventArgs
    {
        #region Properties

        public int UserId { get; private set; }
        public int LocaleId { get; private set; }
        public int ClientId { get; private set; }
        /// <summary>
        /// Passed as given; it is not checked or normalised here.
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// If true, show floppy drives in the machine browse
        /// </summary>
        public bool ShowFloppyDrives { get; private set; }
        /// <summary>
        /// if true, show CDROM drives in the machine browse
        /// </summary>
        public bool ShowCDROMDrives { get; private set; }
        /// <summary>
        /// If true, show network drivesin the machine browse
        /// </summary>
        public bool ShowNetworkDrives { get; private set; }
        /// <summary>
        /// If true, show files along with folders in the machine browse
        /// </summary>
        public bool ShowFoldersOnly { get; private set; }
        /// <summary>
        /// If true, it is a NAS share browse request
        /// </summary>
        public bool IsNasShareBrowse { get; private set; }
        /// <summary>
        /// Path interface machines
        /// </summary>
        public string InterfacePath { get; private set; }
        /// <summary>
        /// This should contain the machine browse response from the consumer of this event
        /// from which to update the callback
        /// </summary>
        public string MachineResp { get; set; }
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="LocaleId"></param>
        /// <param name="ClientId"></param>
        /// <param name="Path"></param>
        /// <param name="ShowFloppyDrives"></param>
        /// <param name="ShowCDROMDrives"></param>
        /// <param name="ShowNetworkDrives"></param>
        /// <param name="ShowFoldersOnly"></param>
        public BrowseFSClientEventArgs(int userId, int localeId, int clientId, string path,
            bool showFloppyDrives, bool showCDROMDrives, bool showNetworkDrives,
            bool showFoldersOnly, bool isNasShareBrowse, string interfacePath)
        {
            UserId = userId;
            LocaleId = localeId;
            ClientId = clientId;
            Path = path;
            ShowFloppyDrives = showFloppyDrives;
            ShowCDROMDrives = showCDROMDrives;
            ShowNetworkDrives = showNetworkDrives;
            ShowFoldersOnly = showFoldersOnly;
            IsNasShareBrowse = isNasShareBrowse;
            InterfacePath = interfacePath;
        }
    }

    /// <summary>
    /// Carries a cloud app browse request. BrowseResponse stays null until a handler sets it.
    /// </summary>
    public class BrowseCloudAppsEventArgs : EventArgs
    {
        public databrowseDataContract.BrowseRequest BrowseRequest { get; private set; }

        /// <summary>
        /// Tells the handler whether to forward the caller's auth token with the browse.
        /// </summary>
        public bool PassAuthToken { get; private set; }

        public BrowseCloudAppsEventArgs(databrowseDataContract.BrowseRequest browseRequest, bool passAuthToken)
        {
            BrowseRequest = browseRequest;
            PassAuthToken = passAuthToken;
        }

        /// <summary>
        /// This is the result of the user callback
        /// </summary>
        public databrowseDataContract.BrowseResponseList BrowseResponse { get; set; }
    }
}
