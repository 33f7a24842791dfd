/*
 * Turns a data source's ClientDistribution settings into a per-client shard allocation, and maps
 * cloud source and sub-source pairs to schema names, SEDSType values, role names and permission
 * flags. GetParticipatingClients fetches the cloud's preferred clients and counts each client's
 * free shard slots against a per-node limit. It rejects requests that cannot fit, then passes the
 * free-slot map to the EQUAL or FILL_FIRST_AVAILABLE allocator. The result maps client id to shard
 * count. The remaining methods are independent lookups and parsers that fall back to "default",
 * null, zero or false when nothing matches.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.DataSource;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static com.pelvevel.biz.DataSource.DataSourceClientDistributionMap;

namespace com.pelvevel.biz.DataSource.util
{
    public class DataSourceConfigurationUtil
    {
        /// <summary>
        /// Returns a map from client id to the number of shards placed on that client.
        /// allAvailableClients is replaced, not appended to, once the fetch succeeds. A null or
        /// empty fetch throws CustomException 12708 before the list is touched, while the two
        /// capacity failures below throw after the list has been filled.
        /// </summary>
        public static Dictionary<int, int> GetParticipatingClients(int cloudId, ClientDistribution clientDistributionObj, ref List<int> allAvailableClients)
        {
            List<global::com.pelvevel.biz.common.DM2PreferredClientsInfo> clients = CIServerImpl.GetPreferredClientsForCloudId(cloudId,string.Empty, clientDistributionObj.ClientDistributionOrder);
            if (clients == null || clients.Count == 0)
            {
                throw new CustomException(12708, $"Could not fetch any clients for cloudId {cloudId}");
            }

            allAvailableClients = new List<int>();
            // Shard limit per node, looked up by dmConf under the key shown with 200 passed as the
            // second argument. Clients at or above this limit receive no shards.
            int maxShardsLimitForNode = dmConf.GetGenericIntValWithCache("nMaxCvCloudShardsOnNode", 200);
            Dictionary<int, int> clientIdToShardCount = new Dictionary<int, int>();
            int totalFreeCoresAvailableInCloud = 0;

            // Every fetched client joins allAvailableClients, but only clients below the limit
            // enter the free-slot map. Example with a limit of 200: a client holding 195 shards
            // contributes 5 free slots, while one holding 200 or more is left out of the map.
            foreach (var client in clients)
            {
                allAvailableClients.Add(client.ClientId);
                if (client.TotalCvShardsCount < maxShardsLimitForNode)
                {
                    int numberOfAvailableShards = maxShardsLimitForNode - client.TotalCvShardsCount;
                    totalFreeCoresAvailableInCloud += numberOfAvailableShards;
                    clientIdToShardCount[client.ClientId] = numberOfAvailableShards;
                }
            }

            // Rejects the request when the free slots summed over all clients fall short of
            // ShardsCount. Example: free slots of 3, 2 and 1 give 6, so an 8-shard data source
            // throws, while a 2-shard one continues. This check also guarantees that the EQUAL
            // round-robin loop ends.
            if (totalFreeCoresAvailableInCloud < clientDistributionObj.ShardsCount)
            {
                throw new CustomException(1001, $"Cannot accomodate the [{clientDistributionObj.ShardsCount}] shards since only [{totalFreeCoresAvailableInCloud}] slots are available");
            }

            // Counts only clients with free slots against MaxShardsPerClient. Example: 1
            // client with a cap of 2 cannot take 8 shards.
            if ((clientIdToShardCount.Count * clientDistributionObj.MaxShardsPerClient) < clientDistributionObj.ShardsCount)
            {
                throw new CustomException(1001, $"Number of shards [{clientDistributionObj.ShardsCount}] is greater than the clients can accomodate [{clientIdToShardCount.Count * clientDistributionObj.MaxShardsPerClient}]");
            }

            Dictionary<int, int> participatingClientIds = null;

            // Chooses the allocator from DistributionType. Any value other than the two listed
            // leaves the result null, and that null is returned as is.
            switch (clientDistributionObj.DistributionType)
            {
                case ClientDistributionType.EQUAL:
                    // The free-slot map is decremented in place by the allocator. It is local to
                    // this method, so only the returned map matters afterwards.
                    participatingClientIds = DataSourceConfigurationUtil.GetEquallyDistributedClients(clientIdToShardCount, clientDistributionObj.ShardsCount);
                    break;
                case ClientDistributionType.FILL_FIRST_AVAILABLE:
                    // Only this allocator applies MaxShardsPerClient to each client's share; EQUAL
                    // is bounded by each client's free slots.
                    participatingClientIds = DataSourceConfigurationUtil.GetFillFirstDistributedClients(clientIdToShardCount, clientDistributionObj.ShardsCount, clientDistributionObj.MaxShardsPerClient);
                    break;
            }

            return participatingClientIds;
        }


        /// <summary>
        /// The sub-source type is ignored for file system and SharePoint, so
        /// SE_DSTYPE_FS_INDEX_CS_V3 also yields "fsindex". Every other source type needs one of its
        /// listed sub-source types. Any unmatched pair keeps "default"; for example,
        /// SE_DSTYPE_EXCHANGE_ONLY with SE_DSTYPE_FS_INDEX.
        /// </summary>
        public static string GetSchemaType(CloudSourceType sourceType, CloudSubSourceType subSourceType)
        {
            string schemaType = "default";
            switch (sourceType)
            {
                case CloudSourceType.SE_DSTYPE_FS_ONLY:
                    schemaType = "fsindex";
                    break;

                case CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_EXCHANGE_USER_MAILBOX)
                    {
                        schemaType = "usermbx";
                    }
                    else if (subSourceType == CloudSubSourceType.SE_DSTYPE_MBX_JOURNAL)
                    {
                        schemaType = "journalmbx";
                    }
                    else if (subSourceType == CloudSubSourceType.SE_DSTYPE_EXCHANGE_CS_MAILBOX)
                    {
                        schemaType = "contentstorembx";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_VIRT_VMACHINE:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_CURRENT)
                    {
                        schemaType = "vmindex";
                    }
                    else if (subSourceType == CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_VERSION)
                    {
                        schemaType = "vmindexversion";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_AZURE_AD_ONLY:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_AZURE_AUDITDATA)
                    {
                        schemaType = "azuread";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_DYN365:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_DYN365_CDS)
                    {
                        schemaType = "dynamic365";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_ONEDRIVE_ONLY:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_ONEDRIVE_CS_ONLY)
                    {
                        schemaType = "onedriveindex";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_SPONLINE_ONLY:
                    schemaType = "sharepointindex";
                    break;

                case CloudSourceType.DATA_SOURCE_TYPE_DEFAULT:
                    if (subSourceType == CloudSubSourceType.INDEX_SUB_TYPE_DEFAULT)
                    {
                        schemaType = "idxlogs";
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_TEAMS_ONLY:
                    if (subSourceType == CloudSubSourceType.SE_DSTYPE_TEAMS_DEFAULT)
                    {
                        schemaType = "teams";
                    }
                    break;
            }
            return schemaType;
        }

        /// <summary>
        /// Builds a bit mask in which each passing DataSourceTypeInfo test ORs in one
        /// SECoreAttribute flag. Several flags can be set at once, and 0 means none apply. Each
        /// test receives the enum's ToString() text, which is the member name for a defined value.
        /// </summary>
        public static int GetAdditionalCoreAttribute(SEDSType dsType)
        {
            int coreAttributeFlags = 0;

            if (DataSourceTypeInfo.IsDBOnlyDataSourceType(dsType.ToString()))
            {
                coreAttributeFlags |= (int)SECoreAttribute.SE_CORE_ATTR_ONLY_DBINFO_IMPORT;
            }

            if (DataSourceTypeInfo.IsDummyCIInfoDataSourceType(dsType.ToString()))
            {
                coreAttributeFlags |= (int)SECoreAttribute.SE_CORE_ATTR_DUMMY_CIINFO;
            }

            if (DataSourceTypeInfo.UseOriginalCoreNameDataSourceType(dsType.ToString()))
            {
                coreAttributeFlags |= (int)SECoreAttribute.SE_CORE_ATTR_USE_ORIGINAL_CORE_NAME;
            }

            if (DataSourceTypeInfo.IgnoreCoreCreationDataSourceType(dsType.ToString()))
            {
                coreAttributeFlags |= (int)SECoreAttribute.SE_CORE_ATTR_CORE_NOT_CREATED;
            }

            return coreAttributeFlags;
        }

        /// <summary>
        /// Enum.TryParse with ignoreCase set to true accepts member names in any letter case as
        /// well as numeric strings, and a numeric string parses even when no member has that value.
        /// On failure TryParse sets the out value to 0, and an exception leaves the initial 0, so
        /// (SEDSType)0 comes back both for failures and for input naming the zero member. Failures
        /// are only logged.
        /// </summary>
        public static SEDSType ParseDataSourceType(string dsTypeAsStringOrInt)
        {
            SEDSType dsType = (SEDSType)0;
            try
            {
                if (!Enum.TryParse<SEDSType>(dsTypeAsStringOrInt, true, out dsType))
                {
                    LogUtil.getLogger().DebugLvl("DataSourceConfigurationUtil:ParseDataSourceType", 1, "Failed to parse input " + dsTypeAsStringOrInt + " ", new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("DataSourceConfigurationUtil:ParseDataSourceType", 1, "Failed to parse input " + dsTypeAsStringOrInt + " with error message " + ex.Message, new object[0]);
            }
            return dsType;
        }

        /// <summary>
        /// Same parsing, logging and zero fallback as ParseDataSourceType, applied to
        /// SETemplateType.
        /// </summary>
        public static SETemplateType ParseTemplateType(string templateTypeAsStr)
        {
            SETemplateType templateType = (SETemplateType)0;
            try
            {
                if (!Enum.TryParse<SETemplateType>(templateTypeAsStr, true, out templateType))
                {
                    LogUtil.getLogger().DebugLvl("ParseTemplateType", 1, "Failed to parse input for templateId " + templateTypeAsStr + " ", new object[0]);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("ParseTemplateType", 1, "Failed to parse input " + templateTypeAsStr + " with error message " + ex.Message, new object[0]);
            }
            return templateType;
        }

        /// <summary>
        /// True when the pair maps to an SEDSType; the mapped value itself is discarded.
        /// </summary>
        public static bool IsValidSourceTypeInfoStandAlone(CloudSourceType srcType, CloudSubSourceType subSrcType)
        {
            SEDSType dsType = (SEDSType)0;
            return DataSourceConfigurationUtil.GetDSTypeForSourceTypeStandAlone(srcType, subSrcType, ref dsType);
        }
        /// <summary>
        /// Maps on the source type alone, except for DATA_SOURCE_TYPE_DEFAULT, which also needs
        /// INDEX_SUB_TYPE_DEFAULT. Every Exchange sub-source type gives SE_DSTYPE_EXCHANGE_MBX.
        /// When no mapping applies, the method returns false and leaves dsType as the caller passed
        /// it.
        /// </summary>
        public static bool GetDSTypeForSourceTypeStandAlone(CloudSourceType srcType, CloudSubSourceType subSrcType, ref SEDSType dsType)
        {
            bool isFound = false;
            SEDSType? dsTypeFromSrcType = null;

            switch (srcType)
            {
                case CloudSourceType.SE_DSTYPE_FS_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_FS_INDEX;
                    break;

                case CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_EXCHANGE_MBX;
                    break;

                case CloudSourceType.SE_DSTYPE_VIRT_VMACHINE:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_VIRT_VMACHINE;
                    break;

                case CloudSourceType.SE_DSTYPE_AZURE_AD_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_AZURE_AD;
                    break;

                case CloudSourceType.SE_DSTYPE_DYN365:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_DYN365;
                    break;

                case CloudSourceType.SE_DSTYPE_ONEDRIVE_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_ONEDRIVE_INDEX;
                    break;
                case CloudSourceType.SE_DSTYPE_SPONLINE_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_SPONLINE_INDEX;
                    break;
                case CloudSourceType.DATA_SOURCE_TYPE_DEFAULT:
                    if (subSrcType == CloudSubSourceType.INDEX_SUB_TYPE_DEFAULT)
                    {
                        dsTypeFromSrcType = SEDSType.SE_DSTYPE_IDX_LOGS;
                    }
                    break;

                case CloudSourceType.SE_DSTYPE_TEAMS_ONLY:
                    dsTypeFromSrcType = SEDSType.SE_DSTYPE_TEAMS_INDEX;
                    break;


            }

            if (dsTypeFromSrcType != null)
            {
                dsType = dsTypeFromSrcType.Value;
                isFound = true;
            }

            return isFound;
        }

        /// <summary>
        /// Returns a name only for the file system index pair: "fsindex_" followed by the cloud's
        /// internal name after StringUtil.RemoveSpecialCharacters. Any other pair returns null. The
        /// cloud name is looked up before the pair is checked, so the lookup runs on every call.
        /// </summary>
        public static string GetStandAloneDynamicCollectionName(int cloudId, CloudSourceType sourceType, CloudSubSourceType subSourceType)
        {
            string dynamicCollName = null;

            string cloudName = StringUtil.RemoveSpecialCharacters(AnalyticsEngineImpl.GetInternalCloudNameByCloudId(cloudId));
            if (sourceType == CloudSourceType.SE_DSTYPE_FS_ONLY && subSourceType == CloudSubSourceType.SE_DSTYPE_FS_INDEX)
            {
                dynamicCollName = $"fsindex_{cloudName}";
            }

            return dynamicCollName;
        }

        /// <summary>
        /// Copies the cloud id, index server client id, collection name and source types from
        /// req.collectionReq, and the data source name from req.dataSource. It then attaches the
        /// whole request, XML-encoded, as the only additional property. A null collectionReq,
        /// ciserver or dataSource throws NullReferenceException while the object is built.
        /// </summary>
        public static CollectionReq ConvertCreateDataSourceReqToCollectionReq(CreateDataSourceReq req)
        {
            CollectionReq collReq = new CollectionReq()
            {
                cloudId = req.collectionReq.ciserver.cloudID,
                indexServerClientId = req.collectionReq.ciserver.indexServerClientId,
                collectionName = req.collectionReq.collectionName,
                dataSourceName = req.dataSource.datasourceName,
                sourceType = req.collectionReq.sourceType,
                subSourceType = req.collectionReq.subsourceType,

                additionalCollectionProperty = new List<NameValuePair>()
                {
                    new NameValuePair()
                    {
                        // Readers of the CollectionReq must look up this exact name to reach the
                        // encoded request.
                        name = "CreateDatasourceReqObj",
                        value = XmlManagedMsg.XMLEncoder.encode(req)
                    }
                },
            };

            return collReq;
              
           
        }


        /// <summary>
        /// File system, Exchange and the default source type permit only their listed sub-source
        /// types. Azure AD, Dynamics, VM, OneDrive, SharePoint and Teams permit any sub-source
        /// type, and unlisted source types give false. Every pair registered in
        /// DataSourceClientDistributionMap passes.
        /// </summary>
        public static bool IsCvCloudPermitted(CloudSourceType sourceType, CloudSubSourceType subSourceType)
        {
            bool isCvCloudEnabled = false;
            switch (sourceType)
            {
                case CloudSourceType.SE_DSTYPE_FS_ONLY:
                    {
                        if (subSourceType == CloudSubSourceType.SE_DSTYPE_FS_INDEX || subSourceType == CloudSubSourceType.SE_DSTYPE_FS_INDEX_CS_V3)
                        {
                            isCvCloudEnabled = true;
                        }
                        break;
                    }
                case CloudSourceType.SE_DSTYPE_EXCHANGE_ONLY:
                    {
                        if (subSourceType == CloudSubSourceType.SE_DSTYPE_EXCHANGE_USER_MAILBOX || subSourceType == CloudSubSourceType.SE_DSTYPE_MBX_JOURNAL || subSourceType == CloudSubSourceType.SE_DSTYPE_EXCHANGE_CS_MAILBOX)
                        {
                            isCvCloudEnabled = true;
                        }
                        break;
                    }
                case CloudSourceType.SE_DSTYPE_AZURE_AD_ONLY:
                    {
                        isCvCloudEnabled = true;
                        break;
                    }

                case CloudSourceType.SE_DSTYPE_DYN365:
                    {
                        isCvCloudEnabled = true;
                        break;
                    }

                case CloudSourceType.SE_DSTYPE_VIRT_VMACHINE:
                    {
                        isCvCloudEnabled = true;
                        break;
                    }

                case CloudSourceType.SE_DSTYPE_ONEDRIVE_ONLY:
                    {
                        isCvCloudEnabled = true;
                        break;
                    }

                case CloudSourceType.SE_DSTYPE_SPONLINE_ONLY:
                    {
                        isCvCloudEnabled = true;
                        break;
                    }
                case CloudSourceType.DATA_SOURCE_TYPE_DEFAULT:
                    if (subSourceType == CloudSubSourceType.INDEX_SUB_TYPE_DEFAULT)
                    {
                        isCvCloudEnabled = true;
                    }
                    break;


                case CloudSourceType.SE_DSTYPE_TEAMS_ONLY:
                    isCvCloudEnabled = true;
                    break;
            }
            return isCvCloudEnabled;
        }

        /// <summary>
        /// Decides from the stored "multinodefederatedid" property of the data source rather than
        /// from source types. It returns true only when that value parses as an integer above zero;
        /// a non-integer, zero or negative value gives false.
        /// </summary>
        public static bool IsCvCloudPermitted(int dataSourceId)
        {
            bool isCvCloudEnabled = false;
            int multinodeFederatedId = 0;

            string multinodeFederatedIdStr = new DatasourceHandler().GetDataSourceProperty(dataSourceId, "multinodefederatedid");
            if (int.TryParse(multinodeFederatedIdStr, out multinodeFederatedId) && multinodeFederatedId > 0)
            {
                isCvCloudEnabled = true;
            }

            return isCvCloudEnabled;
        }

        /// <summary>
        /// True only for the VM version pair; every other pair, including the VM current pair,
        /// gives false.
        /// </summary>
        public static bool ShouldSkipDSCreationForCvCloud(CloudSourceType sourceType, CloudSubSourceType subSourceType)
        {
            bool shallSkip = false;
            if (sourceType == CloudSourceType.SE_DSTYPE_VIRT_VMACHINE && subSourceType == CloudSubSourceType.SE_DSTYPE_VIRT_VMACHINE_VERSION)
            {
                shallSkip = true;
            }

            return shallSkip;
        }

        /// <summary>
        /// Three types get null and download center gets its own name; every other SEDSType falls
        /// through to "Data Analytics".
        /// </summary>
        public static string GetRoleTypeName(SEDSType dsType)
        {
            string roleTypeName = null;

            switch (dsType)
            {
                case SEDSType.SE_DSTYPE_DOWNLOADCENTER_ONLY:
                    {
                        roleTypeName = "Download Center";
                        break;
                    }
                case SEDSType.SE_DSTYPE_UNKNOWN:
                case SEDSType.SE_DSTYPE_IDXSERVER_INDEX:
                case SEDSType.SE_DSTYPE_CLIENT_MANAGEMENT:
                    {
                        break;
                    }
                default:
                    {
                        roleTypeName = "Data Analytics";
                        break;
                    }
            }
            return roleTypeName;
        }

        /// <summary>
        /// Round-robin allocation: walks the client keys in order, giving one shard to each client
        /// that still has a free slot and skipping those at zero, until numberOfShards are placed.
        /// Example with free slots A 3, B 1, C 5 and 8 shards: the placements go A, B, C, A, C, A,
        /// C, C, giving A 3, B 1, C 4. Termination relies on the free slots summing to at least
        /// numberOfShards. Zero shards give an empty map.
        /// </summary>
        private static Dictionary<int,int> GetEquallyDistributedClients(Dictionary<int,int> clientIdToCoresCount, int numberOfShards)
        {
          List <int> doubleCheckList = clientIdToCoresCount.Keys.ToList<int>();
            LogUtil.getLogger().DebugLvl("DataSourceConfigurationUtil:GetEquallyDistributedClients", 1, $"Performing equal distribution of {numberOfShards} shards on clients [{string.Join<int>(",", doubleCheckList)}]");
            Dictionary<int,int> distributionForClients = new Dictionary<int,int>();
            int i = 0;
            int clientCount = clientIdToCoresCount.Count;
            int shardsUsed = 0;
            while (shardsUsed < numberOfShards)
            {
                // i keeps growing across passes, so the modulo wraps back to the first client
                // after the last one.
                int checkClientId = doubleCheckList[i % clientCount];
                if (clientIdToCoresCount[checkClientId] > 0)
                {
                    if (distributionForClients.ContainsKey(checkClientId) == true)
                    {
                        distributionForClients[checkClientId]++;
                    }
                    else
                    {
                        distributionForClients[checkClientId] = 1;
                    }
                    // Decrements the caller's map in place, so a client is skipped in later passes
                    // once its free slots reach zero.
                    clientIdToCoresCount[checkClientId]--;
                    shardsUsed++;
                }
                i++;
            }
            return distributionForClients;
        }
        /// <summary>
        /// Visits clients in enumeration order and gives each the smaller of its free slots and
        /// maxShardsPerClient. The last client reached takes only the remainder. Example with free
        /// slots A 10, B 3, C 10, a cap of 4 and 8 shards: A gets 4 (4 left), B gets 3 (1 left), C
        /// gets 1. The input map is not modified, and clients after the last placement are absent
        /// from the result.
        /// </summary>
        private static Dictionary<int,int> GetFillFirstDistributedClients(Dictionary<int,int> clientIdToCoresCount, int numberOfShards, int maxShardsPerClient)
        {
            LogUtil.getLogger().DebugLvl("DataSourceConfigurationUtil:GetEquallyDistributedClients", 1, $"Performing fill first available distribution of {numberOfShards} shards on clients [{string.Join(",", clientIdToCoresCount.Keys)}] with maximum of {maxShardsPerClient} shards per client");

            Dictionary<int, int> distributionForClients = new Dictionary<int, int>();
            foreach (var entry in clientIdToCoresCount)
            {
                // Stops once every shard is placed, so later clients get no zero entries.
                if (numberOfShards <= 0)
                {
                    break;
                }

                // Limits the share to maxShardsPerClient; a client with fewer free slots offers
                // only what it has.
                int shardsPending = entry.Value > maxShardsPerClient ? maxShardsPerClient : entry.Value;
                if (numberOfShards >= shardsPending)
                {
                    distributionForClients[entry.Key] = shardsPending;
                    numberOfShards -= shardsPending;
                }
                else
                {
                    // The remaining shards fit within this client's share, so it takes exactly
                    // that many and the count drops to zero.
                    distributionForClients[entry.Key] = numberOfShards;
                    numberOfShards = 0;
                }
            }

            return distributionForClients;
        }
    }
}
