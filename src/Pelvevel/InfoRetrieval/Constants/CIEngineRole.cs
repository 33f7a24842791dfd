/*
 * Holds, as const strings, the role name of each kind of index server, one per data source kind
 * plus None. Because they are const, their values are compiled into the calling code, so a changed
 * value reaches a caller only after that caller is rebuilt.
 */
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
            /// <summary>
            /// The values contain spaces and mixed case, so a role only matches when its text is
            /// spelled exactly like this.
            /// </summary>
            public const string EdgeRole = "EDGE Drive";
            public const string FSRole = "FileSystem Index";
            public const string NFSRole = "NFS Index";
            public const string ExchangeRole = "Exchange Index";
            public const string VirtualMachineRole = "Virtual Machine";
            public const string SharePointRole = "SharePoint Index";
            public const string OneDriveRole = "OneDrive Index";
            public const string TeamsRole = "Teams Index";
            public const string CloudPaaSRole = "Cloud PaaS Index";
            public const string ActiveDirectoryRole = "ActiveDirectory Index";
            public const string Dynamic365Role = "Dynamic365 Index";
        }
    }
}
