/*
 * Holds the table of index server roles in one lazily built shared instance, with the collections
 * each role creates and their shard, replica, routing and naming settings. The constructor runs
 * Init, whose Add calls append RoleCollection entries under each role id; after that the table is
 * only read. Callers fetch a role's collections by id, find the collection for a source and
 * sub-source pair, and resolve a collection's concrete name for a cloud. Each role's type name and
 * index directory come from the RoleInfoAttr on its RoleInfo member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.indexing.role
{
    // Index server roles (ids of dmCloud.GetSolrCloudRoleInfos), their collections, and the role collection of each source/sub-source pair.
    public class RoleCreationMap
    {
        /// <summary>
        /// Replica option of a role collection. ONE is 0 and is the default in both RoleCollection
        /// and Add. TWO is set on the four meta-info entries, and ALL only on the data source info
        /// entry.
        /// </summary>
        public enum EReplicationOption
        {
            ONE = 0,
            TWO = 1,
            ALL = 2
        }

        public enum EShardNodeOption
        {
            /// <summary>
            /// ShardsCount is the collection's total, whatever the node count; an entry that passes
            /// no shard option gets this, with one shard.
            /// </summary>
            TOTAL = 0,
            // ShardsCount shards on each node: the total is ShardsCount times the node count.
            EACH_NODE = 1
        }

        /// <summary>
        /// Carries a RoleInfo member's type name and index directory. GetAttr reads it by
        /// reflection for GetRoleTypeName and for RelativeParentDataDir in Add.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
        public class RoleInfoAttr : Attribute
        {
            public string RoleTypeName { get; set; }
            public string IndexDirectory { get; set; }

            public RoleInfoAttr(string roleTypeName, string indexDirectory)
            {
                RoleTypeName = roleTypeName;
                IndexDirectory = indexDirectory;
            }
        }

        // As the first commit numbers them: 4 download center, 8 review set, 0x11 virtual machine (CloudUtils.CreateLegacyCloudV2);
        // 7: EDGE Drive (EdiscoveryHelper.AddEdgeRoleToIndexServer); 16: the role IndexServerCloudConfiguration adds to every cloud.
        public enum RoleInfo
        {
            /// <summary>
            /// The values run from 1 through 19 with none missing, declared out of order; lookups
            /// use only the number, through Enum.IsDefined and the map's int keys. Every member
            /// carries a RoleInfoAttr.
            /// </summary>
            [RoleInfoAttr(RoleConstants.RoleName.DATA_ANALYTICS, RoleConstants.RoleIndexDirectory.DATA_ANALYTICS)]
            DATA_ANALYTICS = 1,
            [RoleInfoAttr(RoleConstants.RoleName.LOG_MONITORING, RoleConstants.RoleIndexDirectory.LOG_MONITORING)]
            LOG_MONITORING = 2,
            [RoleInfoAttr(RoleConstants.RoleName.DOWNLOAD_CENTER, RoleConstants.RoleIndexDirectory.DOWNLOAD_CENTER)]
            DOWNLOAD_CENTER = 4,
            [RoleInfoAttr(RoleConstants.RoleName.REVIEW_SET, RoleConstants.RoleIndexDirectory.REVIEW_SET)]
            REVIEW_SET = 8,
            [RoleInfoAttr(RoleConstants.RoleName.WEB_ANALYTICS, RoleConstants.RoleIndexDirectory.WEB_ANALYTICS)]
            WEB_ANALYTICS = 5,
            [RoleInfoAttr(RoleConstants.RoleName.NAS_ARRAY_REPORTING, RoleConstants.RoleIndexDirectory.NAS_ARRAY_REPORTING)]
            NAS_ARRAY_REPORTING = 6,
            [RoleInfoAttr(RoleConstants.RoleName.EDGE_DRIVE, RoleConstants.RoleIndexDirectory.EDGE_DRIVE)]
            EDGE_DRIVE = 7,
            [RoleInfoAttr(RoleConstants.RoleName.EXCHANGE_INDEX, RoleConstants.RoleIndexDirectory.EXCHANGE_INDEX)]
            EXCHANGE_INDEX = 3,
            [RoleInfoAttr(RoleConstants.RoleName.NFS_INDEX, RoleConstants.RoleIndexDirectory.NFS_INDEX)]
            NFS_INDEX = 9,
            [RoleInfoAttr(RoleConstants.RoleName.FILESYSTEM_INDEX, RoleConstants.RoleIndexDirectory.FILESYSTEM_INDEX)]
            FILESYSTEM_INDEX = 10,
            [RoleInfoAttr(RoleConstants.RoleName.DEFAULT_INDEX, RoleConstants.RoleIndexDirectory.DEFAULT_INDEX)]
            DEFAULT_INDEX = 11,
            [RoleInfoAttr(RoleConstants.RoleName.VIRTUAL_MACHINE_INDEX, RoleConstants.RoleIndexDirectory.VIRTUAL_MACHINE_INDEX)]
            VIRTUAL_MACHINE_INDEX = 17,
            [RoleInfoAttr(RoleConstants.RoleName.CLOUD_PAAS_INDEX, RoleConstants.RoleIndexDirectory.CLOUD_PAAS_INDEX)]
            CLOUD_PAAS_INDEX = 13,
            [RoleInfoAttr(RoleConstants.RoleName.SHAREPOINT_INDEX, RoleConstants.RoleIndexDirectory.SHAREPOINT_INDEX)]
            SHAREPOINT_INDEX = 14,
            [RoleInfoAttr(RoleConstants.RoleName.ACTIVE_DIRECTORY_INDEX, RoleConstants.RoleIndexDirectory.ACTIVE_DIRECTORY_INDEX)]
            ACTIVE_DIRECTORY_INDEX = 15,
            [RoleInfoAttr(RoleConstants.RoleName.DATASOURCE_INFO_INDEX, RoleConstants.RoleIndexDirectory.DATASOURCE_INFO_INDEX)]
            DATASOURCE_INFO_INDEX = 16,
            [RoleInfoAttr(RoleConstants.RoleName.ONEDRIVE_INDEX, RoleConstants.RoleIndexDirectory.ONEDRIVE_INDEX)]
            ONEDRIVE_INDEX = 12,
            [RoleInfoAttr(RoleConstants.RoleName.DYNAMIC365_INDEX, RoleConstants.RoleIndexDirectory.DYNAMIC365_INDEX)]
            DYNAMIC365_INDEX = 18,
            [RoleInfoAttr(RoleConstants.RoleName.TEAMS_INDEX, RoleConstants.RoleIndexDirectory.TEAMS_INDEX)]
            TEAMS_INDEX = 19
        }

        /// <summary>
        /// One collection a role creates. The property defaults (replication ONE, one shard, TOTAL)
        /// match Add's, but PersistIndex defaults to false here, while Add sets true unless told
        /// otherwise.
        /// </summary>
        public class RoleCollection
        {
            public int RoleId { get; set; }
            public CloudSourceType SourceType { get; set; }
            public CloudSubSourceType SubSourceType { get; set; }
            /// <summary>
            /// Fixed collection name; for a dynamic entry with no format, it is the prefix that
            /// gets joined to the cleaned cloud name with _.
            /// </summary>
            public string CollectioName { get; set; }
            /// <summary>
            /// Add sets this whenever a format is passed, even an empty one, and the name is then
            /// built for each cloud.
            /// </summary>
            public bool IsDynamicCollectioName { get; set; }
            // The collection is only a template: collections are made later, one per data source, never when the role is added.
            public bool IsDynamicCollectionTemplateOnly { get; set; }
            /// <summary>
            /// Composite format with {0} for the cleaned cloud name; null or empty falls back to
            /// CollectioName + "_{0}".
            /// </summary>
            public string DynamicCollectionNameFormat { get; set; }
            /// <summary>
            /// Copied by Add from the role's RoleInfoAttr, so every collection of one role shares
            /// it.
            /// </summary>
            public string RelativeParentDataDir { get; set; }
            /// <summary>
            /// Null unless Add is given one; in Init, only the user mailbox entry and both virtual
            /// machine entries set one.
            /// </summary>
            public string DocumentRoutingField { get; set; }
            public EReplicationOption ReplicationFactor { get; set; } = EReplicationOption.ONE;
            public int ShardsCount { get; set; } = 1;
            public EShardNodeOption ShardsNodeFactor { get; set; } = EShardNodeOption.TOTAL;
            public bool PersistIndex { get; set; }
            /// <summary>
            /// Makes the entry a fallback in GetRoleCollection for any sub-source of its source
            /// type that has no exact entry; Init sets it on the file system, data cube STANDARD
            /// and review set entries.
            /// </summary>
            public bool AnySubSource { get; set; }
        }

        /// <summary>
        /// Guards only the first creation of _instance; lookups take no lock.
        /// </summary>
        private static readonly object _lock = new object();
        private static RoleCreationMap _instance;

        /// <summary>
        /// Maps each role id to its collections in Add order. It is filled only by Init inside the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<int, List<RoleCollection>> _roleCollections = new Dictionary<int, List<RoleCollection>>();

        private RoleCreationMap()
        {
            Init();
        }

        /// <summary>
        /// The second null check inside the lock stops two threads that both saw null from building
        /// two maps; the first check lets later calls skip the lock.
        /// </summary>
        public static RoleCreationMap GetInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new RoleCreationMap();
                }
            }
            return _instance;
        }

        // The exact pair first, else the collection serving any sub-source of the source type.
        public RoleCollection GetRoleCollection(CloudSourceType sourceType, CloudSubSourceType subSourceType)
        {
            // All roles' entries are flattened, so an exact pair under any role wins over a
            // fallback under any role.
            IEnumerable<RoleCollection> all = _roleCollections.Values.SelectMany(i => i);
            // Example: DATACUBE with DataCubeFSDefaultImpl matches its own entry, not the STANDARD
            // fallback. FS with a sub-source other than Default finds no exact entry and gets the
            // FS Default entry. CV_CLOUD_FILES has no fallback, so an unlisted sub-source of it
            // gives null.
            return all.FirstOrDefault(i => i.SourceType == sourceType && i.SubSourceType == subSourceType)
                ?? all.FirstOrDefault(i => i.SourceType == sourceType && i.AnySubSource);
        }

        /// <summary>
        /// A null list gives an empty map, a repeated id counts once, and ids with no entries are
        /// left out, so roles such as LOG_MONITORING or TEAMS_INDEX never appear. Each list is a
        /// new copy, but the RoleCollection objects in it are shared with the map.
        /// </summary>
        public Dictionary<int, List<RoleCollection>> GetRoleCollections(List<int> roleIds)
        {
            Dictionary<int, List<RoleCollection>> result = new Dictionary<int, List<RoleCollection>>();
            if (roleIds == null)
                return result;
            foreach (int roleId in roleIds.Distinct())
            {
                if (_roleCollections.TryGetValue(roleId, out List<RoleCollection> collections) && collections.Count > 0)
                    result[roleId] = collections.ToList();
            }
            return result;
        }

        /// <summary>
        /// Null for a number with no RoleInfo member, such as 0 or 20; otherwise the type name from
        /// the member's RoleInfoAttr.
        /// </summary>
        public string GetRoleTypeName(int roleId)
        {
            if (!Enum.IsDefined(typeof(RoleInfo), roleId))
                return null;
            return GetAttr((RoleInfo)roleId)?.RoleTypeName;
        }

        // Dynamic names: the format filled with the cloud name, lower case, other than letters, digits, _ and - made _.
        public static string GetRoleCollectionCollectionName(RoleCollection collection, string cloudName)
        {
            if (collection == null)
                return null;
            // A null collection gives null; a fixed name is returned as stored, with no cleaning
            // or lower-casing.
            if (!collection.IsDynamicCollectioName)
                return collection.CollectioName;

            string format = string.IsNullOrEmpty(collection.DynamicCollectionNameFormat) ? collection.CollectioName + "_{0}" : collection.DynamicCollectionNameFormat;
            StringBuilder suffix = new StringBuilder();
            // The name is trimmed first, so outer spaces are dropped rather than turned into _; a
            // null cloud name gives an empty suffix.
            foreach (char c in (cloudName ?? string.Empty).Trim())
            {
                // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII; each
                // space, dot or other character becomes one _.
                suffix.Append(char.IsLetterOrDigit(c) || c == '_' || c == '-' ? c : '_');
            }
            // The whole result is lower-cased, format text included. With format "Idx_{0}" and
            // cloud name " My Cloud.1 ", the trimmed name "My Cloud.1" gives the suffix
            // "My_Cloud_1" and the result "idx_my_cloud_1". A format naming {1} or higher throws
            // FormatException.
            return string.Format(format, suffix.ToString()).ToLowerInvariant();
        }

        /// <summary>
        /// ToString gives the member name for a defined value, whose field carries the attribute;
        /// an undefined number gives digits, no field matches, and the result is null.
        /// </summary>
        private static RoleInfoAttr GetAttr(RoleInfo role)
        {
            var field = typeof(RoleInfo).GetField(role.ToString());
            return field == null ? null : (RoleInfoAttr)Attribute.GetCustomAttribute(field, typeof(RoleInfoAttr));
        }

        /// <summary>
        /// Appends one entry to the role's list, creating the list on first use, so entries keep
        /// the order of the calls, which GetRoleCollection's first-match lookup follows. A non-null
        /// dynamicFormat marks the name as dynamic.
        /// </summary>
        private void Add(RoleInfo role, CloudSourceType sourceType, CloudSubSourceType subSourceType, string collectionName, string dynamicFormat,
            bool templateOnly = false, string routingField = null, EReplicationOption replication = EReplicationOption.ONE,
            int shards = 1, EShardNodeOption shardNode = EShardNodeOption.TOTAL, bool persistIndex = true, bool anySubSource = false)
        {
            int roleId = (int)role;
            if (!_roleCollections.TryGetValue(roleId, out List<RoleCollection> list))
            {
                list = new List<RoleCollection>();
                _roleCollections[roleId] = list;
            }
            list.Add(new RoleCollection
            {
                RoleId = roleId,
                SourceType = sourceType,
                SubSourceType = subSourceType,
                CollectioName = collectionName,
                IsDynamicCollectioName = dynamicFormat != null,
                IsDynamicCollectionTemplateOnly = templateOnly,
                DynamicCollectionNameFormat = dynamicFormat,
                RelativeParentDataDir = GetAttr(role)?.IndexDirectory,
                DocumentRoutingField = routingField,
                ReplicationFactor = replication,
                ShardsCount = shards,
                ShardsNodeFactor = shardNode,
                PersistIndex = persistIndex,
                AnySubSource = anySubSource
            });
        }

        /// <summary>
        /// Adds twenty-nine entries across twelve roles. The meta-info index entries of Exchange,
        /// SharePoint and OneDrive pass the same name and format, so on one cloud all three resolve
        /// to the same collection name.
        /// </summary>
        private void Init()
        {
            // Documents are routed by OwnerId, with one shard on each node; by the EACH_NODE rule,
            // a three-node cloud gives the collection three shards.
            Add(RoleInfo.EXCHANGE_INDEX, CloudSourceType.EXCHANGE, CloudSubSourceType.ExchangeMailbox, RoleConstants.CollectionNameConst.USERMAILBOX,
                RoleConstants.DynamicCollectionNameConst.USERMAILBOX, routingField: "OwnerId", shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.EXCHANGE_INDEX, CloudSourceType.EXCHANGE, CloudSubSourceType.JournalMailBox, RoleConstants.CollectionNameConst.JOURNALMAILBOX,
                RoleConstants.DynamicCollectionNameConst.JOURNALMAILBOX, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.EXCHANGE_INDEX, CloudSourceType.EXCHANGE, CloudSubSourceType.PSTMailBox, RoleConstants.CollectionNameConst.CONTENTSTOREMBX,
                RoleConstants.DynamicCollectionNameConst.CONTENTSTOREMBX, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            // No shard options are passed, so the collection has one shard in total, with replica
            // option TWO.
            Add(RoleInfo.EXCHANGE_INDEX, CloudSourceType.EXCHANGE, CloudSubSourceType.Archive, RoleConstants.CollectionNameConst.METAINFO_INDEX,
                RoleConstants.DynamicCollectionNameConst.METAINFOIDX, replication: EReplicationOption.TWO);

            Add(RoleInfo.EDGE_DRIVE, CloudSourceType.EDGE, CloudSubSourceType.Drive, RoleConstants.CollectionNameConst.EDGE,
                RoleConstants.DynamicCollectionNameConst.EDGE, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.EDGE_DRIVE, CloudSourceType.EDGE, CloudSubSourceType.DriveVersion, RoleConstants.CollectionNameConst.EDGEVERSION,
                RoleConstants.DynamicCollectionNameConst.EDGEVERSION, shards: 1, shardNode: EShardNodeOption.EACH_NODE);

            // The three file-share entries are exact pairs with no fallback, so any other NFS
            // sub-source finds no collection.
            Add(RoleInfo.NFS_INDEX, CloudSourceType.NFS, CloudSubSourceType.NFSLatest, RoleConstants.CollectionNameConst.NFSINDEX_LATEST,
                RoleConstants.DynamicCollectionNameConst.NFSINDEX_LATEST, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.NFS_INDEX, CloudSourceType.NFS, CloudSubSourceType.NFSVersion, RoleConstants.CollectionNameConst.NFSINDEX_VERSION,
                RoleConstants.DynamicCollectionNameConst.NFSINDEX_VERSION, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.NFS_INDEX, CloudSourceType.NFS, CloudSubSourceType.NFSExtent, RoleConstants.CollectionNameConst.NFSINDEX_EXTENT,
                RoleConstants.DynamicCollectionNameConst.NFSINDEX_EXTENT, shards: 1, shardNode: EShardNodeOption.EACH_NODE);

            // FileSystem Index: one collection for any file system sub-source, plus the logs collections.
            Add(RoleInfo.FILESYSTEM_INDEX, CloudSourceType.FS, CloudSubSourceType.Default, RoleConstants.CollectionNameConst.FSINDEX,
                RoleConstants.DynamicCollectionNameConst.FSINDEX, shards: 1, shardNode: EShardNodeOption.EACH_NODE, anySubSource: true);
            // Uses the METAINFO constants, not the METAINFO_INDEX ones: one shard, replica ONE,
            // index persisted.
            Add(RoleInfo.FILESYSTEM_INDEX, CloudSourceType.LOGSFILE, CloudSubSourceType.FSRemoteRetentionBackupFilterAndMetadata, RoleConstants.CollectionNameConst.METAINFO,
                RoleConstants.DynamicCollectionNameConst.METAINFO);
            // Besides the data cube and review set entries, this is the only one with persistIndex
            // false.
            Add(RoleInfo.FILESYSTEM_INDEX, CloudSourceType.INFO, CloudSubSourceType.LogsClassification, RoleConstants.CollectionNameConst.IDXLOGS,
                RoleConstants.DynamicCollectionNameConst.IDXLOGS, persistIndex: false);

            Add(RoleInfo.VIRTUAL_MACHINE_INDEX, CloudSourceType.VIRTUALMACHINE, CloudSubSourceType.VirtualMachineLatest, RoleConstants.CollectionNameConst.VIRTUALMACHINEINDEX,
                RoleConstants.DynamicCollectionNameConst.VIRTUALMACHINE, routingField: "VMUniqueIdentifier", shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.VIRTUAL_MACHINE_INDEX, CloudSourceType.VIRTUALMACHINE, CloudSubSourceType.VirtualMachineVersion, RoleConstants.CollectionNameConst.VIRTUALMACHINEINDEX_VERSION,
                RoleConstants.DynamicCollectionNameConst.VIRTUALMACHINEVERSION, routingField: "VMUniqueIdentifier", shards: 1, shardNode: EShardNodeOption.EACH_NODE);

            // Data source info: the role every cloud keeps.
            Add(RoleInfo.DATASOURCE_INFO_INDEX, CloudSourceType.INFO, CloudSubSourceType.DataCubeLogsAndInfo, RoleConstants.CollectionNameConst.DATASOURCEINFO,
                RoleConstants.DynamicCollectionNameConst.DATASOURCEINFO, replication: EReplicationOption.ALL);

            // Data Analytics: data cube collections are made per data source, from templates.
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.DATACUBE, CloudSubSourceType.DataCubeFSDefaultImpl, RoleConstants.CollectionNameConst.DATACUBE_FS,
                RoleConstants.DynamicCollectionNameConst.DATACUBEFS, templateOnly: true, persistIndex: false);
            // A null format keeps the fixed DATACUBE name, which the other data cube template
            // entries below share.
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.DATACUBE, CloudSubSourceType.DataCubeLDAPDefaultImpl, RoleConstants.CollectionNameConst.DATACUBE,
                null, templateOnly: true, persistIndex: false);
            // Fallback for any other DATACUBE sub-source; the FS and LDAP entries above are exact
            // pairs, so GetRoleCollection prefers them.
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.DATACUBE, CloudSubSourceType.STANDARD, RoleConstants.CollectionNameConst.DATACUBE,
                null, templateOnly: true, persistIndex: false, anySubSource: true);
            // These three CV_CLOUD_FILES entries have no fallback, so only these sub-sources map
            // to the data cube template.
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.CV_CLOUD_FILES, CloudSubSourceType.CV_MS_365, RoleConstants.CollectionNameConst.DATACUBE, null, templateOnly: true, persistIndex: false);
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.CV_CLOUD_FILES, CloudSubSourceType.CV_MS_365_BLOB, RoleConstants.CollectionNameConst.DATACUBE, null, templateOnly: true, persistIndex: false);
            Add(RoleInfo.DATA_ANALYTICS, CloudSourceType.CV_CLOUD_FILES, CloudSubSourceType.CV_NEWS, RoleConstants.CollectionNameConst.DATACUBE, null, templateOnly: true, persistIndex: false);

            // Review Set: one collection per review set, made when the review set is.
            Add(RoleInfo.REVIEW_SET, CloudSourceType.REVIEWSET, CloudSubSourceType.Default, RoleConstants.RoleIndexDirectory.REVIEW_SET.ToLowerInvariant(),
                null, templateOnly: true, persistIndex: false, anySubSource: true);

            Add(RoleInfo.CLOUD_PAAS_INDEX, CloudSourceType.CLOUDPAAS, CloudSubSourceType.CloudPaaS, RoleConstants.CollectionNameConst.CLOUD_PAAS_INDEX,
                RoleConstants.DynamicCollectionNameConst.CLOUD_PAAS_INDEX, shards: 1, shardNode: EShardNodeOption.EACH_NODE);

            Add(RoleInfo.SHAREPOINT_INDEX, CloudSourceType.SHAREPOINT, CloudSubSourceType.SharepointOnlineContent, RoleConstants.CollectionNameConst.SHAREPOINT_INDEX,
                RoleConstants.DynamicCollectionNameConst.SHAREPOINT_INDEX, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            // Same name, format and replica option TWO as the Exchange archive entry.
            Add(RoleInfo.SHAREPOINT_INDEX, CloudSourceType.SHAREPOINT, CloudSubSourceType.SharepointUserGroupInfo, RoleConstants.CollectionNameConst.METAINFO_INDEX,
                RoleConstants.DynamicCollectionNameConst.METAINFOIDX, replication: EReplicationOption.TWO);

            // No shard or replica arguments are passed: one shard in total, replica ONE, index
            // persisted.
            Add(RoleInfo.ACTIVE_DIRECTORY_INDEX, CloudSourceType.AZUREAD, CloudSubSourceType.AzureADIdx, RoleConstants.CollectionNameConst.AZUREAD_INDEX,
                RoleConstants.DynamicCollectionNameConst.AZUREAD_INDEX);
            Add(RoleInfo.ACTIVE_DIRECTORY_INDEX, CloudSourceType.AZUREAD, CloudSubSourceType.AzureADMetadataIdx, RoleConstants.CollectionNameConst.ADMETAINFO_INDEX,
                RoleConstants.DynamicCollectionNameConst.ADMETAINFO_IDX, replication: EReplicationOption.TWO);

            Add(RoleInfo.ONEDRIVE_INDEX, CloudSourceType.ONEDRIVE, CloudSubSourceType.OneDriveContent, RoleConstants.CollectionNameConst.ONEDRIVE_INDEX,
                RoleConstants.DynamicCollectionNameConst.ONEDRIVE_INDEX, shards: 1, shardNode: EShardNodeOption.EACH_NODE);
            Add(RoleInfo.ONEDRIVE_INDEX, CloudSourceType.ONEDRIVE, CloudSubSourceType.OneDriveUserGroupInfo, RoleConstants.CollectionNameConst.METAINFO_INDEX,
                RoleConstants.DynamicCollectionNameConst.METAINFOIDX, replication: EReplicationOption.TWO);
        }
    }
}
