namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Role names of index servers, as the server records carry them.
        /// </summary>
        public static class CIEngineRole
        {
            public const string None = "";
            public const string EdgeRole = "EdgeRole";
            public const string FSRole = "FSRole";
            public const string NFSRole = "NFSRole";
            public const string ExchangeRole = "ExchangeRole";
            public const string VirtualMachineRole = "VirtualMachineRole";
            public const string SharePointRole = "SharePointRole";
            public const string OneDriveRole = "OneDriveRole";
            public const string TeamsRole = "TeamsRole";
            public const string CloudPaaSRole = "CloudPaaSRole";
            public const string ActiveDirectoryRole = "ActiveDirectoryRole";
            public const string Dynamic365Role = "Dynamic365Role";
        }
    }
}
