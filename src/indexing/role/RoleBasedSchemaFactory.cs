/*
 * Picks the role schema implementation for a cloud source type and sub-source type pair.
 * RoleSchemaReqInfo is a plain holder of public fields for a role schema request, with no logic of
 * its own. The factory keeps no state and builds a new object on each call. Pairs that no branch
 * matches return null, so callers must handle a missing schema.
 */
using static DM2WebDB.dbIndexing;
using EntityInfoByGroup = DM2WebDB.EntityInfoByGroup;

using com.pelvevel.biz.sea.DCubeDataContract;

using DM2ContentIndexingMsg;


namespace com.pelvevel.biz.indexing.role
{
    public class RoleSchemaReqInfo
    {
        public DataSourceInfo dsInfo;
        public CloudSourceType srcType;
        public CloudSubSourceType subSrcType;
        public string solrUrl;
        public EntityInfoByGroup entityInfos;
    }
    public class RoleBasedSchemaFactory
    {
        /// <summary>
        /// The source type selects the case and the sub-type chooses within it. Only the FS,
        /// REVIEWSET and DATACUBE cases ignore the sub-type or fall back to a default, so they are
        /// the only ones that can never return null.
        /// </summary>
        public static IRoleBaseSchema GetInstance(DM2ContentIndexingMsg.CloudSourceType type, DM2ContentIndexingMsg.CloudSubSourceType subSourceType)
        {
            // IRoleBaseSchema holds class instances, so its default is null. That null is returned
            // for any combination that no branch below assigns.
            IRoleBaseSchema baseSchema = default(IRoleBaseSchema);
            switch (type)
            {
                case CloudSourceType.FS:
                    baseSchema = new FileRoleImpl();
                    break;

                case CloudSourceType.EXCHANGE:
                    // Journal and PST mailboxes share JournalMailBoxRoleImpl, and Archive uses the
                    // generic MetaInfoRoleImpl. Any other Exchange sub-type leaves the result
                    // null.
                    if (subSourceType.Equals(CloudSubSourceType.ExchangeMailbox))
                        baseSchema = new ExchangeMailBoxRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.JournalMailBox))
                        baseSchema = new JournalMailBoxRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.PSTMailBox))
                        baseSchema = new JournalMailBoxRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.Archive))
                        baseSchema = new MetaInfoRoleImpl();
                    break;
                case CloudSourceType.EDGE:
                    if (subSourceType.Equals(CloudSubSourceType.Drive))
                        baseSchema = new EdgeDriveRoleImpl();
                    // This is a separate if rather than an else-if. If both checks ever matched,
                    // the version implementation would win because it is assigned last.
                    if (subSourceType.Equals(CloudSubSourceType.DriveVersion))
                        baseSchema = new EdgeDriveVersionRoleImpl();
                    break;
                case CloudSourceType.NFS:
                    if (subSourceType.Equals(CloudSubSourceType.NFSLatest))
                        baseSchema = new NFSLatestRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.NFSVersion))
                        baseSchema = new NFSVersionRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.NFSExtent))
                        baseSchema = new NFSExtentRoleImpl();
                    break;
                case CloudSourceType.REVIEWSET:
                    // Every REVIEWSET request gets the same implementation whatever its sub-type,
                    // the same as FS above.
                    baseSchema = new ReviewSetRoleImpl();
                    break;
                case CloudSourceType.DATACUBE:
                    // The final else makes DataCubeDefaultRoleImpl the fallback for every other
                    // DATACUBE sub-type, so this case never yields null.
                    if (subSourceType.Equals(CloudSubSourceType.DataCubeFSDefaultImpl))
                        baseSchema = new DataCubeFSDefaultRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.DataCubeLDAPDefaultImpl))
                        baseSchema = new DataCubeLDAPDefaultRoleImpl();
                    else
                        baseSchema = new DataCubeDefaultRoleImpl();
                    break;
                case CloudSourceType.VIRTUALMACHINE:
                    if (subSourceType.Equals(CloudSubSourceType.VirtualMachineLatest))
                        baseSchema = new VirtualMachineLatestRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.VirtualMachineVersion))
                        baseSchema = new VirtualMachineVersionRoleImpl();
                    break;
                case CloudSourceType.LOGSFILE:
                    // Only this one sub-type is recognised for LOGSFILE. Any other sub-type
                    // returns null.
                    if (subSourceType.Equals(CloudSubSourceType.FSRemoteRetentionBackupFilterAndMetadata))
                        baseSchema = new FSRoleImpl();
                    break;
                case CloudSourceType.INFO:
                    if (subSourceType.Equals(CloudSubSourceType.DataCubeLogsAndInfo))
                        baseSchema = new DataCubeDataSourceInfoRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.LogsClassification))
                        baseSchema = new FsIdxLogsRoleImpl();
                    break;
                case CloudSourceType.CLOUDPAAS:
                    if (subSourceType.Equals(CloudSubSourceType.CloudPaaS))
                        baseSchema = new CloudPaaSRoleImpl();
                    break;
                case CloudSourceType.SHAREPOINT:
                    if (subSourceType.Equals(CloudSubSourceType.SharepointOnlineContent))
                        baseSchema = new SharePointRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.SharepointUserGroupInfo))
                        baseSchema = new MetaInfoRoleImpl();
                    break;
                case CloudSourceType.AZUREAD:
                    if (subSourceType.Equals(CloudSubSourceType.AzureADIdx))
                        baseSchema = new AzureADIndexRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.AzureADMetadataIdx))
                        baseSchema = new MetaInfoRoleImpl();
                    break;
                case CloudSourceType.ONEDRIVE:
                    if (subSourceType.Equals(CloudSubSourceType.OneDriveContent))
                        baseSchema = new OneDriveRoleImpl();
                    else if (subSourceType.Equals(CloudSubSourceType.OneDriveUserGroupInfo))
                        baseSchema = new MetaInfoRoleImpl();
                    break;
            }
            // A source type with no case above also reaches this line with null.
            return baseSchema;
        }
    }
}
