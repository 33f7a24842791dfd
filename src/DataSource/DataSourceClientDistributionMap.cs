/*
 * Holds a fixed table of shard distribution settings, one entry per cloud source type and
 * sub-source type pair, built in the constructor and afterwards only read. Callers get the shared
 * instance from GetInstance and look a pair up with GetClientDistributionForDatasource. They
 * receive a copy of the stored ClientDistribution, or null when the pair has no entry.
 * GetParticipatingClients in DataSourceConfigurationUtil consumes these settings. ShardsCount,
 * MaxShardsPerClient and DistributionType decide how many shards go to which clients, and
 * ClientDistributionOrder is passed on when candidate clients are fetched.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.DataSource.util;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using static com.pelvevel.biz.DataSource.DataSourceClientDistributionMap;

namespace com.pelvevel.biz.DataSource
{
    public class DataSourceClientDistributionMap
    {
        /// <summary>
        /// Keyed by Tuple, which compares both enum values, so a tuple built at lookup time finds
        /// the entry added under an equal tuple in Init. Only Init adds to it, so its contents are
        /// fixed once construction finishes.
        /// </summary>
        private readonly Dictionary<Tuple<CloudSourceType, CloudSubSourceType>,ClientDistribution> sourceTypeDistributionMap = new Dictionary<Tuple<CloudSourceType,CloudSubSourceType>, ClientDistribution>();

        /// <summary>
        /// Shared instance created lazily by GetInstance; it stays null until the first call.
        /// </summary>
        private static DataSourceClientDistributionMap _dsClientDistributionMap = null;

        /// <summary>
        /// Serialises creation of the shared instance so that concurrent first calls to GetInstance
        /// build only one table.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Selects the allocator used by GetParticipatingClients. EQUAL hands out shards one at a
        /// time, round-robin; FILL_FIRST_AVAILABLE gives each client as many as its cap and free
        /// slots allow before moving on. Every entry registered in Init uses EQUAL.
        /// </summary>
        public enum ClientDistributionType
        {
            EQUAL,
            FILL_FIRST_AVAILABLE
        }

        /// <summary>
        /// Public, so any caller can build an independent table besides the shared one, and each
        /// construction runs Init again. Init uses Dictionary.Add, so a pair listed twice would
        /// throw ArgumentException here and no instance would be produced.
        /// </summary>
        public DataSourceClientDistributionMap()
        {
            this.Init();
        }

        /// <summary>
        /// Double-checked locking. The outer null test skips the lock once the instance exists. The
        /// inner test stops a thread that waited on the lock from building a second table after
        /// another thread has already created one.
        /// </summary>
        public static DataSourceClientDistributionMap GetInstance()
        {
            if (DataSourceClientDistributionMap._dsClientDistributionMap == null)
            {
                lock (_lock)
                {
                    if (DataSourceClientDistributionMap._dsClientDistributionMap == null)
                    {
                        DataSourceClientDistributionMap._dsClientDistributionMap = new DataSourceClientDistributionMap();
                    }
                }
            }
            return DataSourceClientDistributionMap._dsClientDistributionMap;
        }

        /// <summary>
        /// Returns null when the pair has no entry, so callers must check before reading
        /// ShardsCount or other settings. Example: (SE_DSTYPE_SPONLINE_ONLY,
        /// SE_DSTYPE_SHAREPOINTONLINE_DEFAULT) returns a copy with 2 shards and a cap of 2.
        /// SE_DSTYPE_SPONLINE_ONLY with any other sub-source type returns null.
        /// </summary>
        public ClientDistribution GetClientDistributionForDatasource(CloudSourceType srcType, CloudSubSourceType subSrcType)
        {
            ClientDistribution distribution = null;
            Tuple<CloudSourceType, CloudSubSourceType> key = this.GetTuple(srcType, subSrcType);
            if (this.sourceTypeDistributionMap.ContainsKey(key))
            {
                // Returns a copy, so a caller that changes ShardsCount or any other property on
                // its result leaves the stored entry, and every later lookup, unchanged.
                distribution = this.sourceTypeDistributionMap[key].Clone();
            }
            return distribution;
        }

        /// <summary>
        /// Registers one entry per supported pair. Each entry repeats its key in SourceType and
        /// SubSourceType, so a returned copy still tells which pair it came from. Entries that
        /// leave RoutingKeyFieldName unset carry null there.
        /// </summary>
        private void Init()
        {
            // The only entry that sets ReuseExistingMultinodeConfiguration to true. With
            // ShardsCount and MaxShardsPerClient both 8, a single client with free slots passes
            // the per-client check in GetParticipatingClients (1 x 8 >= 8), but the cloud must
            // still have at least 8 free slots in total.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_FS_ONLY, CloudSubSourceType.SE_DSTYPE_FS_INDEX),
               new ClientDistribution
               {
                   SourceType = CloudSourceType.SE_DSTYPE_FS_ONLY,
                   SubSourceType = CloudSubSourceType.SE_DSTYPE_FS_INDEX,
                   RoleTypeName = "Data Analytics",
                   ShardsCount = 8,
                   MaxShardsPerClient = 8,
                   DistributionType = ClientDistributionType.EQUAL,
                   ReuseExistingMultinodeConfiguration = true,
                   RoutingKeyFieldName = "ApplicationId",
                   RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                   ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
               }
           );

            // One shard with a cap of 8 per client. The per-client check needs only one client
            // with free slots (1 x 8 >= 1), and the total check needs just one free slot in the
            // cloud.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_FS_ONLY, CloudSubSourceType.SE_DSTYPE_FS_INDEX_CS_V3),
               new ClientDistribution
               {
                   SourceType = CloudSourceType.SE_DSTYPE_FS_ONLY,
                   SubSourceType = CloudSubSourceType.SE_DSTYPE_FS_INDEX_CS_V3,
                   RoleTypeName = "FileSystem Index",
                   ShardsCount = 1,
                   MaxShardsPerClient = 8,
                   DistributionType = ClientDistributionType.EQUAL,
                   ReuseExistingMultinodeConfiguration = false,
                   RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                   ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
               }
           );

            // User mailboxes partition on OwnerId. The journal and content-store mailbox entries
            // that follow share this role name and these shard numbers but set no routing key.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY, CloudSubSourceType.SE_DSTYPE_EXCHANGE_USER_MAILBOX),
              new ClientDistribution
              {
                  SourceType = CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY,
                  SubSourceType = CloudSubSourceType.SE_DSTYPE_EXCHANGE_USER_MAILBOX,
                  RoleTypeName = "Exchange Index",
                  ShardsCount = 8,
                  MaxShardsPerClient = 8,
                  DistributionType = ClientDistributionType.EQUAL,
                  ReuseExistingMultinodeConfiguration = false,
                  RoutingKeyFieldName = "OwnerId",
                  RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                  ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
              }
          );
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY, CloudSubSourceType.SE_DSTYPE_MBX_JOURNAL),
              new ClientDistribution
              {
                  SourceType = CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY,
                  SubSourceType = CloudSubSourceType.SE_DSTYPE_MBX_JOURNAL,
                  RoleTypeName = "Exchange Index",
                  ShardsCount = 8,
                  MaxShardsPerClient = 8,
                  DistributionType = ClientDistributionType.EQUAL,
                  ReuseExistingMultinodeConfiguration = false,
                  RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                  ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
              }
          );
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY, CloudSubSourceType.SE_DSTYPE_EXCHANGE_CS_MAILBOX),
              new ClientDistribution
              {
                  SourceType = CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY,
                  SubSourceType = CloudSubSourceType.SE_DSTYPE_EXCHANGE_CS_MAILBOX,
                  RoleTypeName = "Exchange Index",
                  ShardsCount = 8,
                  MaxShardsPerClient = 8,
                  DistributionType = ClientDistributionType.EQUAL,
                  ReuseExistingMultinodeConfiguration = false,
                  RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                  ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
              }
          );

            // The current and version VM entries differ only in SubSourceType, and both route on
            // VMUniqueIdentifier. ShouldSkipDSCreationForCvCloud returns true for the version
            // pair.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_VIRT_VMACHINE, CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_CURRENT),
                new ClientDistribution
                {
                    SourceType = CloudSourceType.SE_DSTYPE_VIRT_VMACHINE,
                    SubSourceType = CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_CURRENT,
                    RoleTypeName = "Virtual Machine",
                    ShardsCount = 8,
                    MaxShardsPerClient = 8,
                    DistributionType = ClientDistributionType.EQUAL,
                    ReuseExistingMultinodeConfiguration = false,
                    RoutingKeyFieldName = "VMUniqueIdentifier",
                    RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                    ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                }
            );
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_VIRT_VMACHINE, CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_VERSION),
                new ClientDistribution
                {
                    SourceType = CloudSourceType.SE_DSTYPE_VIRT_VMACHINE,
                    SubSourceType = CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_VERSION,
                    RoleTypeName = "Virtual Machine",
                    ShardsCount = 8,
                    MaxShardsPerClient = 8,
                    DistributionType = ClientDistributionType.EQUAL,
                    ReuseExistingMultinodeConfiguration = false,
                    RoutingKeyFieldName = "VMUniqueIdentifier",
                    RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                    ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                }
            );
            // One shard with a cap of one. Any client with at least one free slot satisfies both
            // capacity checks, and EQUAL places the shard on the first client key of the free-slot
            // map.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_AZURE_AD_ONLY, CloudSubSourceType.SE_DSTYPE_AZURE_AUDITDATA),
                new ClientDistribution
                {
                    SourceType = CloudSourceType.SE_DSTYPE_AZURE_AD_ONLY,
                    SubSourceType = CloudSubSourceType.SE_DSTYPE_AZURE_AUDITDATA,
                    RoleTypeName = "ActiveDirectory Index",
                    ShardsCount = 1,
                    MaxShardsPerClient = 1,
                    DistributionType = ClientDistributionType.EQUAL,
                    ReuseExistingMultinodeConfiguration = false,
                    RoutingKeyFieldName = "ClientId",
                    RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                    ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                }
            );
            // Two shards, at most two per client. With EQUAL and two clients that have free slots,
            // each receives one shard; a lone client needs two free slots and then takes both.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_DYN365, CloudSubSourceType.SE_DSTYPE_DYN365_CDS),
                new ClientDistribution
                {
                    SourceType = CloudSourceType.SE_DSTYPE_DYN365,
                    SubSourceType = CloudSubSourceType.SE_DSTYPE_DYN365_CDS,
                    RoleTypeName = "Dynamic365 Index",
                    ShardsCount = 2,
                    MaxShardsPerClient = 2,
                    DistributionType = ClientDistributionType.EQUAL,
                    ReuseExistingMultinodeConfiguration = false,
                    RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                    ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                }
            );
            // Routes on OwnerId like the user mailbox entry, and is sized like the FS_INDEX_CS_V3
            // entry: one shard with a cap of 8.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_ONEDRIVE_ONLY, CloudSubSourceType.SE_DSTYPE_ONEDRIVE_CS_ONLY),
                new ClientDistribution
                {
                    SourceType = CloudSourceType.SE_DSTYPE_ONEDRIVE_ONLY,
                    SubSourceType = CloudSubSourceType.SE_DSTYPE_ONEDRIVE_CS_ONLY,
                    RoleTypeName = "OneDrive Index",
                    ShardsCount = 1,
                    MaxShardsPerClient = 8,
                    DistributionType = ClientDistributionType.EQUAL,
                    ReuseExistingMultinodeConfiguration = false,
                    RoutingKeyFieldName = "OwnerId",
                    RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                    ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                }
            );
            // GetSchemaType maps every SharePoint sub-source type to one schema. This table,
            // however, has an entry only for SE_DSTYPE_SHAREPOINTONLINE_DEFAULT, so other
            // SharePoint sub-source types get null from GetClientDistributionForDatasource.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_SPONLINE_ONLY, CloudSubSourceType.SE_DSTYPE_SHAREPOINTONLINE_DEFAULT),
                 new ClientDistribution
                 {
                     SourceType = CloudSourceType.SE_DSTYPE_SPONLINE_ONLY,
                     SubSourceType = CloudSubSourceType.SE_DSTYPE_SHAREPOINTONLINE_DEFAULT,
                     RoleTypeName = "SharePoint Index",
                     ShardsCount = 2,
                     MaxShardsPerClient = 2,
                     DistributionType = ClientDistributionType.EQUAL,
                     ReuseExistingMultinodeConfiguration = false,
                     RoutingKeyFieldName = "SPWebGUID",
                     RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                     ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
                 }
             );
            // Default source and sub-source pair. GetSchemaType maps it to "idxlogs", and
            // GetDSTypeForSourceTypeStandAlone maps it to SE_DSTYPE_IDX_LOGS.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.DATA_SOURCE_TYPE_DEFAULT, CloudSubSourceType.INDEX_SUB_TYPE_DEFAULT),
               new ClientDistribution
               {
                   SourceType = CloudSourceType.DATA_SOURCE_TYPE_DEFAULT,
                   SubSourceType = CloudSubSourceType.INDEX_SUB_TYPE_DEFAULT,
                   RoleTypeName = "System Default",
                   ShardsCount = 8,
                   MaxShardsPerClient = 8,
                   DistributionType = ClientDistributionType.EQUAL,
                   ReuseExistingMultinodeConfiguration = false,
                   RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                   ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
               }
            );
            // Sized like the Dynamics and SharePoint entries, with two shards and at most two per
            // client, and sets no routing key.
            this.sourceTypeDistributionMap.Add(GetTuple(CloudSourceType.SE_DSTYPE_TEAMS_ONLY, CloudSubSourceType.SE_DSTYPE_TEAMS_DEFAULT),
               new ClientDistribution
               {
                   SourceType = CloudSourceType.SE_DSTYPE_TEAMS_ONLY,
                   SubSourceType = CloudSubSourceType.SE_DSTYPE_TEAMS_DEFAULT,
                   RoleTypeName = "Teams Index",
                   ShardsCount = 2,
                   MaxShardsPerClient = 2,
                   DistributionType = ClientDistributionType.EQUAL,
                   ReuseExistingMultinodeConfiguration = false,
                   RouteType = SEDataSourceRouteType.SINGLE_SHARD,
                   ClientDistributionOrder = DM2WebLib.DM2PreferredClientSortClause.PREFER_GETBULKCI_CLIENTS
               }
            );
        }

        /// <summary>
        /// Builds the composite key used both by Init and by lookups. Tuple equality compares the
        /// two values, so keys built on separate calls match.
        /// </summary>
        private Tuple<CloudSourceType, CloudSubSourceType> GetTuple(CloudSourceType srcType, CloudSubSourceType subSrcType)
        {
            return Tuple.Create(srcType, subSrcType);
        }

        /// <summary>
        /// Settings for one data source kind. All properties are settable; lookups hand out copies,
        /// so changes to a returned object stay local to its holder.
        /// </summary>
        public class ClientDistribution
        {
            public CloudSourceType SourceType
            {
                get;
                set;
            }
            public CloudSubSourceType SubSourceType
            {
                get;
                set;
            }

            public string RoleTypeName
            {
                get;
                set;
            }

            /// <summary>
            /// Defines the total number of shards that must be provisioned by a given data source
            /// </summary>
            public int ShardsCount
            {
                get;
                set;
            }
            /// <summary>
            /// Defines the maximum number of shards, a given data source can be deployed. 
            /// </summary>
            public int MaxShardsPerClient
            {
                get;
                set;
            }

            /// <summary>
            /// Defines the DataSource Client's distribution type
            /// </summary>
            public ClientDistributionType DistributionType
            {
                get;
                set;
            }

            /// <summary>
            /// Reuses the existing multinode configuration to create a new shard
            /// This is applicable to the index servers where the instance of SEA is created for the existing multinode configuration
            /// For ex: FSR Index. Creating a new datasource for FSR Index can call SEADataSourceMgr to create a shard to the existing SEA
            /// </summary>
            public bool ReuseExistingMultinodeConfiguration
            {
                get;
                set;
            }

            /// <summary>
            /// Defines the appropriate routing/partitioning key which is to be configured for the shards when data sources are distributed. 
            /// </summary>
            public string RoutingKeyFieldName
            {
                get;
                set;
            }

            /// <summary>
            /// Routing based on single shard or all shards     
            /// </summary>
            public SEDataSourceRouteType RouteType
            {
                get;
                set;
            }
            
            /// <summary>
            /// Passed to CIServerImpl.GetPreferredClientsForCloudId when GetParticipatingClients
            /// fetches candidate clients. Every entry in the table uses PREFER_GETBULKCI_CLIENTS.
            /// </summary>
            public DM2WebLib.DM2PreferredClientSortClause ClientDistributionOrder
            {
                get;
                set;
            }
            
            /// <summary>
            /// Shallow copy through MemberwiseClone: every property value is copied into a new
            /// object, and reference values such as the strings are shared rather than duplicated.
            /// </summary>
            public ClientDistribution Clone()
            {
                return (ClientDistribution)this.MemberwiseClone();
            }
        }
    }
}
