///////////////////////////////////////////////////////////////
//  RoleConstants.cs
//  Implementation of the Class RoleConstants
///////////////////////////////////////////////////////////////

namespace com.pelvevel.biz.indexing.role
{
    /// <summary>
    /// Groups string constants for roles, collections, core configs and index directories into
    /// nested types that hold no state; being const, each value is compiled into its callers, so a
    /// changed value reaches other assemblies only after they are rebuilt.
    /// </summary>
    public class RoleConstants
    {
        /// <summary>
        /// Role names with spaces and mixed case; most match the field of the same name in
        /// RoleIndexDirectory with spaces removed, e.g. "Data Analytics" to "DataAnalytics", but
        /// VIRTUAL_MACHINE_INDEX and ACTIVE_DIRECTORY_INDEX match the shorter "VMIndex" and
        /// "ADIndex".
        /// </summary>
        public class RoleName
        {
            /// <summary>
            /// SOLR, SYSTEM_DEFAULT and OFFICE365 have no field of the same name in
            /// RoleIndexDirectory.
            /// </summary>
            public const string SOLR = "SOLR";
            public const string DATA_ANALYTICS = "Data Analytics";
            public const string LOG_MONITORING = "Log Monitoring";
            public const string DOWNLOAD_CENTER = "Download Center";
            public const string EDGE_DRIVE = "EDGE Drive";
            public const string REVIEW_SET = "Review Set";
            public const string WEB_ANALYTICS = "Web Analytics";
            public const string NAS_ARRAY_REPORTING = "NAS Array Reporting";
            public const string EXCHANGE_INDEX = "Exchange Index";
            public const string NFS_INDEX = "NFS Index";
            public const string FILESYSTEM_INDEX = "FileSystem Index";
            public const string DEFAULT_INDEX = "Default Index";
            public const string SYSTEM_DEFAULT = "System Default";
            public const string VIRTUAL_MACHINE_INDEX = "Virtual Machine";
            /// <summary>
            /// Same text as RoleIndexDirectory.DATASOURCE_INFO_INDEX, the only role whose name and
            /// directory value are identical.
            /// </summary>
            public const string DATASOURCE_INFO_INDEX = "DataSourceInfo";
            public const string CLOUD_PAAS_INDEX = "Cloud PaaS Index";
            public const string SHAREPOINT_INDEX= "SharePoint Index";
            public const string ACTIVE_DIRECTORY_INDEX = "ActiveDirectory Index";
            public const string ONEDRIVE_INDEX= "OneDrive Index";
            public const string OFFICE365 = "Office365";
            public const string DYNAMIC365_INDEX = "Dynamic365 Index";
            public const string TEAMS_INDEX = "Teams Index";
        }

        /// <summary>
        /// Fixed collection names, all lower case; most reappear in DynamicCollectionNameConst with
        /// a "_{0}" suffix.
        /// </summary>
        public struct CollectionNameConst
        {
            public const string CVCOREFLA = "cvcorefla";
            public const string USERMAILBOX = "usermbx";
            public const string JOURNALMAILBOX = "journalmbx";
            public const string CONTENTSTOREMBX = "contentstorembx";
            public const string EDGE = "edge";
            public const string EDGEVERSION = "version";
            public const string FSINDEX = "fsindex";
            public const string METAINFO = "metainfo";
            public const string IDXLOGS = "idxlogs";
            public const string NFSINDEX_LATEST = "nfsindexlatest";
            public const string NFSINDEX_VERSION = "nfsindexversion";
            public const string NFSINDEX_EXTENT = "nfsindexextent";
            public const string METAINFO_INDEX = "metainfoidx";
            public const string VIRTUALMACHINEINDEX = "vmindex";
            public const string VIRTUALMACHINEINDEX_VERSION = "vmindexversion";
            public const string DATASOURCEINFO = "datasourceinfo";
            /// <summary>
            /// DATACUBE ("dc") is the base of DynamicCollectionNameConst.DATACUBEFS, whereas
            /// DATACUBE_FS holds "file".
            /// </summary>
            public const string DATACUBE = "dc";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex";
            public const string SHAREPOINT_INDEX = "sharepointindex";
            public const string AZUREAD_INDEX = "azuread";
            public const string ADMETAINFO_INDEX = "admetainfo";
            public const string ONEDRIVE_INDEX = "onedriveindex";
            public const string DYNAMIC365_INDEX = "dynamic365";
            public const string TEAMS_INDEX = "teams";
            public const string DATACUBE_FS = "file";
        }

        /// <summary>
        /// Core config names; most equal the collection name of the same field, but FLA is "fla"
        /// where CollectionNameConst.CVCOREFLA is "cvcorefla", and EDGEVERSION is "edgeversion"
        /// where the collection is "version".
        /// </summary>
        public struct CoreConfigNameConst
        {
            public const string FLA = "fla";
            public const string EDGE = "edge";
            public const string EDGEVERSION = "edgeversion";
            public const string FSINDEX = "fsindex";
            public const string METAINFO = "metainfo";
            public const string IDXLOGS = "idxlogs";
            public const string NFSINDEX_LATEST = "nfsindexlatest";
            public const string NFSINDEX_VERSION = "nfsindexversion";
            public const string NFSINDEX_EXTENT = "nfsindexextent";
            public const string METAINFO_INDEX = "metainfoidx";
            public const string DATASOURCEINFO = "datasourceinfo";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex";
            public const string SHAREPOINT_INDEX = "sharepointindex";
            public const string ONEDRIVE_INDEX = "onedriveindex";
        }

        /// <summary>
        /// Composite format strings whose {0} takes one argument, e.g. string.Format(USERMAILBOX,
        /// 3) gives "usermbx_3"; calling string.Format with no argument throws FormatException
        /// because index 0 has nothing to fill it.
        /// </summary>
        public struct DynamicCollectionNameConst
        {
            public const string USERMAILBOX = "usermbx_{0}";
            public const string JOURNALMAILBOX = "journalmbx_{0}";
            public const string CONTENTSTOREMBX = "contentstorembx_{0}";
            public const string EDGE = "edge_{0}";
            /// <summary>
            /// Expands to "version_" plus the argument, not "edgeversion_", in line with
            /// CollectionNameConst.EDGEVERSION.
            /// </summary>
            public const string EDGEVERSION = "version_{0}";
            public const string METAINFOIDX = "metainfoidx_{0}";
            public const string CVCOREFLA = "cvcorefla_{0}";
            public const string NFSINDEX_LATEST = "nfsindexlatest_{0}";
            public const string NFSINDEX_VERSION = "nfsindexversion_{0}";
            public const string NFSINDEX_EXTENT = "nfsindexextent_{0}";
            /// <summary>
            /// VIRTUALMACHINE and VIRTUALMACHINEVERSION build on "vmindex" and "vmindexversion", so
            /// their field names differ from the base fields VIRTUALMACHINEINDEX and
            /// VIRTUALMACHINEINDEX_VERSION.
            /// </summary>
            public const string VIRTUALMACHINE = "vmindex_{0}";
            public const string VIRTUALMACHINEVERSION = "vmindexversion_{0}";
            public const string FSINDEX = "fsindex_{0}";
            public const string IDXLOGS = "idxlogs_{0}";
            public const string METAINFO = "metainfo_{0}";
            public const string DATASOURCEINFO = "datasourceinfo_{0}";
            public const string DATACUBEFS = "dc_{0}";
            public const string CLOUD_PAAS_INDEX = "cloudpaasindex_{0}";
            public const string SHAREPOINT_INDEX = "sharepointindex_{0}";
            public const string AZUREAD_INDEX = "azuread_{0}";
            public const string ADMETAINFO_IDX = "admetainfo_{0}";
            /// <summary>
            /// No patterned form follows for DYNAMIC365_INDEX, TEAMS_INDEX or DATACUBE_FS of
            /// CollectionNameConst.
            /// </summary>
            public const string ONEDRIVE_INDEX = "onedriveindex_{0}";
           
        }

        /// <summary>
        /// Directory names per role, without spaces; IDX_LOGS_INDEX has no role of the same field
        /// name and is the only all-lower-case value.
        /// </summary>
        public struct RoleIndexDirectory
        {
            public const string DATA_ANALYTICS = "DataAnalytics";
            public const string LOG_MONITORING = "LogMonitoring";
            public const string DOWNLOAD_CENTER = "DownloadCenter";
            public const string EDGE_DRIVE = "EDGEDrive";
            public const string REVIEW_SET = "ReviewSet";
            public const string WEB_ANALYTICS = "WebAnalytics";
            public const string NAS_ARRAY_REPORTING = "NASArrayReporting";
            public const string EXCHANGE_INDEX = "ExchangeIndex";
            public const string NFS_INDEX = "NFSIndex";
            public const string FILESYSTEM_INDEX = "FileSystemIndex";
            public const string DEFAULT_INDEX = "DefaultIndex";
            public const string VIRTUAL_MACHINE_INDEX = "VMIndex";
            public const string DATASOURCE_INFO_INDEX = "DataSourceInfo";
            public const string CLOUD_PAAS_INDEX = "CloudPaaSIndex";
            public const string IDX_LOGS_INDEX = "idxlogs";
            public const string SHAREPOINT_INDEX = "SharePointIndex";
            public const string ACTIVE_DIRECTORY_INDEX = "ADIndex";
            public const string ONEDRIVE_INDEX = "OneDriveIndex";
            public const string DYNAMIC365_INDEX = "Dynamic365Index";
            /// <summary>
            /// TEAMS_INDEX and DYNAMIC365_INDEX follow the role name with spaces removed, e.g.
            /// "Teams Index" to "TeamsIndex".
            /// </summary>
            public const string TEAMS_INDEX = "TeamsIndex";

        }
    }
}
