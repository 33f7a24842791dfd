/*
 * Static helpers for the indexing service that build ErrorInfo objects, parse and validate cloud
 * source types, map them to datasource types and turn an external CollectionReq into a
 * CollectionInternalReq. GetCollectionRequest is the main path: it resolves the cloud id, loads
 * nodes and cloud properties from the database and picks a role collection. It then derives the
 * replication factor, shard count, shards per node and node set, recording each as name/value
 * pairs through AddNamePair. GetCloudLanguageProp reads a cloud's index language from a cache,
 * then from the database, with English as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Json;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.indexing.util
{
    using global::com.pelvevel.biz.common;
    using global::com.pelvevel.biz.indexing.datacontract;
    using global::com.pelvevel.biz.indexing.internaldc;
    using global::com.pelvevel.biz.indexing.role;
    using DM2WebDB;
    using DM2WebLib;
    using DM2WebLib.DM2Cache;
    using DM2WebLib.Utils;

    public class IndexingUtil
    {
        /// <summary>
        /// Never throws; it logs the code and message at debug level 1 under the caller's function
        /// name and returns the filled object.
        /// </summary>
        public static ErrorInfo GetErrorObj(string function, int errorcode, string errorMsg)
        {
            ErrorInfo errorObj = new ErrorInfo();
            errorObj.errorCode = errorcode;
            errorObj.errorMsg = errorMsg;

            LogUtil.getLogger().DebugLvl(function, LogUtil.DL_1,
                "Error Information [ Code : {0} and Message : {1}] ", errorcode, errorMsg);

            return errorObj;
        }

        /// <summary>
        /// Unparsable or null input yields Default instead of an exception. Enum.TryParse also
        /// accepts numeric strings even when no member has that value, which is why
        /// IsSourceTypeDefined checks membership separately.
        /// </summary>
        public static DM2ContentIndexingMsg.CloudSourceType ParseCloudSourceType(string sourceType)
        {
            DM2ContentIndexingMsg.CloudSourceType type;

            if (!Enum.TryParse<DM2ContentIndexingMsg.CloudSourceType>(sourceType, out type))
                type = CloudSourceType.Default;

            return type;
        }
        /// <summary>
        /// Applies the same Default fallback as ParseCloudSourceType, for sub source types.
        /// </summary>
        public static DM2ContentIndexingMsg.CloudSubSourceType ParseCloudSubSourceType(string subSourceType)
        {
            DM2ContentIndexingMsg.CloudSubSourceType type;

            if (!Enum.TryParse<DM2ContentIndexingMsg.CloudSubSourceType>(subSourceType, out type))
                type = CloudSubSourceType.Default;

            return type;

        }
        /// <summary>
        /// True only for a named member other than Default, so both a parse fallback and a numeric
        /// value without a member fail.
        /// </summary>
        public static bool IsSourceTypeDefined(DM2ContentIndexingMsg.CloudSourceType value)
            => Enum.IsDefined(typeof(DM2ContentIndexingMsg.CloudSourceType), value) && value != CloudSourceType.Default;

        public static bool IsSubSourceTypeDefined(DM2ContentIndexingMsg.CloudSubSourceType value)
            => Enum.IsDefined(typeof(DM2ContentIndexingMsg.CloudSubSourceType), value) && value != CloudSubSourceType.Default;

        /// <summary>
        /// A source/sub-source pair is valid exactly when GetDSTypeForSourceType can map it; the
        /// initial Common value only satisfies the ref argument and is discarded.
        /// </summary>
        public static bool IsValidSourceTypeInfo(CloudSourceType srcType, CloudSubSourceType subSrcType)
        {
            DM2ContentIndexingMsg.SEDSType dstype = DM2ContentIndexingMsg.SEDSType.Common;
            return GetDSTypeForSourceType(srcType, subSrcType, ref dstype);
        }

        /// <summary>
        /// Returns false and leaves dsType unchanged when no mapping exists. That happens for any
        /// source type without a case, and for Other with a sub source other than NFSArchiver,
        /// OTHERCrawl or Web. Only the Other case looks at subSrcType.
        /// </summary>
        public static bool GetDSTypeForSourceType(CloudSourceType srcType, CloudSubSourceType subSrcType, ref DM2ContentIndexingMsg.SEDSType dsType)
        {
            bool retVal = false;
            // Nullable, so that having no mapping can be told apart from every real SEDSType
            // value.
            DM2ContentIndexingMsg.SEDSType? type = null;
            switch (srcType)
            {
                case CloudSourceType.File:
                    type = DM2ContentIndexingMsg.SEDSType.Edge;
                    break;
                case CloudSourceType.Exchange:
                    type = DM2ContentIndexingMsg.SEDSType.EXCH;
                    break;
                case CloudSourceType.SAP:
                    type = DM2ContentIndexingMsg.SEDSType.SAP;
                    break;
                case CloudSourceType.SharePoint:
                    type = DM2ContentIndexingMsg.SEDSType.SharePoint;
                    break;
                case CloudSourceType.FSCrawl:
                    type = DM2ContentIndexingMsg.SEDSType.FS;
                    break;
                case CloudSourceType.CVOD:
                    type = DM2ContentIndexingMsg.SEDSType.CVOD;
                    break;
                case CloudSourceType.NFS:
                    type = DM2ContentIndexingMsg.SEDSType.NFS;
                    break;
                case CloudSourceType.Other:
                    //Only conversion support for other sub data type is from nfs
                    if (subSrcType == CloudSubSourceType.NFSArchiver)
                    {
                        type = DM2ContentIndexingMsg.SEDSType.CVONFSArchiver;
                    }
                    else if (subSrcType == CloudSubSourceType.OTHERCrawl)
                    {
                        // Other with OTHERCrawl maps to the same FS type as FSCrawl.
                        type = DM2ContentIndexingMsg.SEDSType.FS;
                    }
                    else if (subSrcType == CloudSubSourceType.Web)
                    {
                        type = DM2ContentIndexingMsg.SEDSType.WebUrl;
                    }
                    break;
                case CloudSourceType.VirtualMachine:
                    type = DM2ContentIndexingMsg.SEDSType.VM;
                    break;
                case CloudSourceType.SQL:
                    type = DM2ContentIndexingMsg.SEDSType.SQL;
                    break;
                case CloudSourceType.OPENSTACKOBJECTSTORE:
                    type = DM2ContentIndexingMsg.SEDSType.OPENSTACKOBJECTSTORE;
                    break;
                case CloudSourceType.OnedriveForBusiness:
                    type = DM2ContentIndexingMsg.SEDSType.OneDrive;
                    break;
                case CloudSourceType.AmazonS3Object:
                    type = DM2ContentIndexingMsg.SEDSType.AmazonS3;
                    break;
                case CloudSourceType.MicrosoftAzureBlobStorage:
                    type = DM2ContentIndexingMsg.SEDSType.MicrosoftAzureBlobStorage;
                    break;
                case CloudSourceType.GoogleCloudStorage:
                    type = DM2ContentIndexingMsg.SEDSType.GoogleCloudStorage;
                    break;
                case CloudSourceType.Salesforce:
                    type = DM2ContentIndexingMsg.SEDSType.SalesForce;
                    break;
            }

            if (type != null)
            {
                dsType = type.Value;
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Uses XmlSerializer, so T must be XmlSerializer-compatible (public, with a parameterless
        /// constructor). Writing through a StringWriter makes the XML declaration report utf-16.
        /// </summary>
        public static string GetXMLString<T>(T value)
        {
            string retVal = null;
            using (var sww = new StringWriter())
            {
                var xml = new System.Xml.Serialization.XmlSerializer(typeof(T));
                xml.Serialize(sww, value);
                retVal = sww.ToString();
            }

            return retVal;
        }
       
        /// <summary>
        /// Mutates inpReq: it may fill cloudId and replaces a null additionalCollectionProperty
        /// with an empty list. Supplying nodeIds or roleCollection skips their lookups. Throws
        /// CustomException 12749 when there are no nodes, 12611 when no role collection matches and
        /// E12612 when the replication factor exceeds the nodes in use.
        /// </summary>
        public static CollectionInternalReq GetCollectionRequest(CollectionReq inpReq, List<dmCloud.InternalNodeInfoResp> nodeIds = null, RoleCreationMap.RoleCollection roleCollection = null)
        {
            const string WKF = "IndexingUtil::GetCollectionRequest";
            CollectionInternalReq internalReq = null;

            //Get cloud ID 
            if (inpReq.cloudId == 0 && inpReq.indexServerClientId > 0)
            {
                // The cloud id is resolved from the index server client only when the caller gave
                // none, and the result is written back into inpReq.
                inpReq.cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(inpReq.indexServerClientId);
            }

            dmCloud dbCloud = new dmCloud();
            // Nodes are loaded only when the caller supplied none; a supplied empty list still
            // fails the check below.
            if (nodeIds == null)
                nodeIds = dbCloud.GetSolrCloudNodeClientInfoWithStatus(inpReq.cloudId, true);

            
            if (nodeIds == null || nodeIds.Count == 0)
                throw new CustomException(12749, $"No Nodes were configured for current cloud {inpReq.cloudId}");

            List<AppMsg.NameValueMap> cloudProps = dbCloud.GetCloudProps(inpReq.cloudId, null);

            if(roleCollection == null)
                roleCollection = RoleCreationMap.GetInstance().GetRoleCollection(inpReq.sourceType, inpReq.subSourceType);

            if(roleCollection== null)
                throw new CustomException(12611, $"Current cloud request doesnt have rolecollection populated for source [{(int)inpReq.sourceType}:{inpReq.sourceType}] ans subsource [{(int)inpReq.subSourceType}:{inpReq.subSourceType}]");

            if (inpReq.additionalCollectionProperty == null)
                inpReq.additionalCollectionProperty = new List<global::com.pelvevel.biz.indexing.datacontract.NameValuePair>();

            List<NameValuePair> collectionNamePair = new List<NameValuePair>();
            List<NameValuePair> datasourceNamePair = new List<NameValuePair>();

            // nodeIds is non-null and non-empty at this point, so nodeCount is at least 1.
            int nodeCount = nodeIds != null ? nodeIds.Count : 0;

            string filePath = null;
            int clouddataRep = 0; //Replication count configured on master node config

            // Scans cloud properties by trimmed, case-insensitive name for the index directory and
            // the replication count. A later duplicate overwrites an earlier one, and an
            // unparsable count leaves clouddataRep at 0 because TryParse outputs 0 on failure.
            if (cloudProps != null && cloudProps.Count > 0)
            {
                foreach (var item in cloudProps)
                {
                    if (item.name == null)
                        continue;

                    if (AppMsg.cloudProperties.sIDXDIR.ToString().Equals(item.name.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        filePath = item.value;
                        continue;
                    }

                    if (AppMsg.cloudProperties.sIDXREPCOUNT.ToString().Equals(item.name.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        Int32.TryParse(item.value, out clouddataRep);
                        continue;
                    }
                }
            }

            // Source types come from the role collection, which can differ from inpReq's when the
            // caller passed a roleCollection.
            internalReq = new CollectionInternalReq() { cloudId = inpReq.cloudId, collectionName = inpReq.collectionName };
            internalReq.dataSourceName = String.IsNullOrWhiteSpace(inpReq.dataSourceName) ? inpReq.collectionName : inpReq.dataSourceName;
            internalReq.sourceType = roleCollection.SourceType;
            internalReq.subSourceType = roleCollection.SubSourceType;
            // The lists are attached before they are filled, so the AddNamePair calls below
            // populate internalReq directly.
            internalReq.collectionProperty = collectionNamePair;
            internalReq.datasourceProperty = datasourceNamePair;
            internalReq.additionalFlags = inpReq.reuseIfExists ? new CollectionAdditionalFlags { reuseDataSourceIfExists = true } : null;

            // Both directory entries are added only when a base directory exists; without one, the
            // request goes on without them after logging an error.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.BaseDataDir), filePath);
                // AddNamePair skips this entry if the role collection's relative directory is
                // blank.
                AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.RelativeDataDir), roleCollection.RelativeParentDataDir);
            }
            else
            {
                LogUtil.getLogger().Error(WKF, "Current request doesnt have data directory. CloudId [{0}], collectionName [{1}]", inpReq.cloudId, inpReq.collectionName);
            }

            AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.CoreConfigName), inpReq.collectionName);

            // The role's routing field is the default. A non-blank DocumentRoutingField entry
            // supplied by the caller overrides it, matched by exact, case-sensitive name.
            string docRoutingField = roleCollection.DocumentRoutingField;
            var userProvidedDocRouting = inpReq.additionalCollectionProperty.FirstOrDefault(item => item.name == EnumExtension.Description(CloudConsts.ECollectionProperty.DocumentRoutingField));

            if (userProvidedDocRouting != null && !string.IsNullOrWhiteSpace(userProvidedDocRouting.value))
                docRoutingField = userProvidedDocRouting.value;

            if(!string.IsNullOrWhiteSpace(docRoutingField))
                AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.DocumentRoutingField), docRoutingField);

            // Precedence is the request value, then ALL (every node), then the cloud replication
            // count, then TWO when at least two nodes exist, else 1. Example: three nodes, no
            // request value, role option TWO and no cloud count give 2; adding a cloud count of 3
            // gives 3.
            int reqReplicationFactor = 1;
            
            if(inpReq.replicationFactor > 0 )
                reqReplicationFactor = inpReq.replicationFactor;

            else if(roleCollection.ReplicationFactor == RoleCreationMap.EReplicationOption.ALL)
                reqReplicationFactor = nodeCount;

            else if (clouddataRep > 0)
                reqReplicationFactor = clouddataRep;

            else if (roleCollection.ReplicationFactor == RoleCreationMap.EReplicationOption.TWO && nodeCount >= 2)
                reqReplicationFactor = 2;


            AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.ReplicationFactor), Convert.ToString(reqReplicationFactor));

            int numOfShards = 0;
            int maxShardsPerNode = 0;

            // Example: a role ShardsCount of 2 with EACH_NODE on 3 nodes gives 6 shards.
            numOfShards = inpReq.numberOfShards;
            
            if(numOfShards <= 0)
            {
                numOfShards = roleCollection.ShardsCount;
                if (roleCollection.ShardsNodeFactor == RoleCreationMap.EShardNodeOption.EACH_NODE)
                    numOfShards *= nodeCount;
            }

            if(numOfShards == 1)
            {
                maxShardsPerNode = 1;
            }
            else if (numOfShards > 1 && numOfShards < nodeIds.Count()) // Limit shards on explicitly set node list 
            {
                // With fewer shards than nodes, the node list is shuffled and cut to max(shards,
                // replication) nodes, and the replication check and node set below use this
                // smaller list. Example: 5 nodes, 2 shards and replication 1 keep 2 random nodes,
                // and maxShardsPerNode becomes min(2, 1) = 1.
                Random rnd = new Random();
                //Choose random nodes from existing node list
                nodeIds = nodeIds.OrderBy(i => rnd.Next()).Take(Math.Max(numOfShards, reqReplicationFactor)).ToList();
                
                maxShardsPerNode = Math.Min(numOfShards, reqReplicationFactor);
            }
            else
            {
                // Shards are spread over every node: ceil(shards / nodes) times replication.
                // Example: 6 shards, 3 nodes and replication 2 give ceil(2.0) * 2 = 4.
                maxShardsPerNode = (int)Math.Ceiling(numOfShards * 1.0 / nodeIds.Count) * reqReplicationFactor;
            }

            // This runs after any trimming above, so it compares against the nodes actually used.
            if(reqReplicationFactor > nodeIds.Count)
            {
                throw new CustomException(Err.E12612,
                    $"Invalid collection parameter, request can't have replicationFactor ({reqReplicationFactor}) more than participating node list {nodeIds.Count}.");
            }

            // Nodes whose host/port lookup returns null are dropped without notice, so the node
            // set can list fewer hosts than nodeIds. Each entry is host:port followed by _solr,
            // lowercased.
            var NodeClientHostnames = 
                                    nodeIds.Select(node => new { node = node, res = AnalyticsEngineImpl.GetHostNamePortByClientId(node.ClientId) })
                                    .Where(a => a.res != null)
                                    .Select(a => $"{a.res.Item1}:{a.res.Item2}_solr".ToLower()).ToArray();

            //Set only the explicitly set node list here
            AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.CreateNodeSet),
                                                string.Join(",", NodeClientHostnames));
            AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.ShardsCount), Convert.ToString(numOfShards));
            AddNamePair(collectionNamePair, EnumExtension.Description(CloudConsts.ECollectionProperty.MaxShardsPerNode), Convert.ToString(maxShardsPerNode));
            
            //// Sending all core property to data source property as well
            datasourceNamePair.AddRange(collectionNamePair);

            if (inpReq.additionalCollectionProperty.Count > 0)
                inpReq.additionalCollectionProperty.ForEach((item) => AddNamePair(datasourceNamePair, item.name, item.value));

            return internalReq;
        }

       /// <summary>
       /// Skips blank names or values. Unless alwaysAdd is set, it keeps the first value for a
       /// name, compared ordinally and case-sensitively.
       /// </summary>
       private static void AddNamePair(List<NameValuePair> pair, string name, string value, bool alwaysAdd = false)
        {
            if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(value))
            {
                if (alwaysAdd || !pair.Exists(item => name.Equals(item.name)))
                    pair.Add(new NameValuePair() { name = name, value = value ?? string.Empty });

            }
        }

        /// <summary>
        /// Get datasource name to be created
        /// </summary>
        public static string GetDataSourceName(string cloudName, string collectionName)
        {
            // The collection name comes first. ToTitleCase then applies the current thread
            // culture's title casing, and any exception leaves the name untransformed.
            string stumpedSourceName = $"{collectionName}_{cloudName}";

            try
            {
                stumpedSourceName = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(stumpedSourceName);
            }
            catch (Exception)
            {
                //Continue..
            }

            return stumpedSourceName;
        }

        /// <summary>
        /// Uses exact, case-sensitive comparisons against the role constants; any other role yields
        /// Default, and a null role throws NullReferenceException.
        /// </summary>
        public static DM2ContentIndexingMsg.CloudSourceType GetSourceType(string role)
        {
            if (role.Equals(Pelvevel.InfoRetrieval.Constants.CIEngineRole.ExchangeRole))
                return DM2ContentIndexingMsg.CloudSourceType.Exchange;

            if (role.Equals(Pelvevel.InfoRetrieval.Constants.CIEngineRole.FSRole))
                return DM2ContentIndexingMsg.CloudSourceType.FSCrawl;

            if (role.Equals(Pelvevel.InfoRetrieval.Constants.CIEngineRole.NFSRole))
                return DM2ContentIndexingMsg.CloudSourceType.NFS;

            if (role.Equals(Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole))
                return DM2ContentIndexingMsg.CloudSourceType.File;

            if (role.Equals(Pelvevel.InfoRetrieval.Constants.CIEngineRole.VirtualMachineRole))
                return DM2ContentIndexingMsg.CloudSourceType.VirtualMachine;

            return DM2ContentIndexingMsg.CloudSourceType.Default;
        }

        /// <summary>
        /// additionalParams become the top-level properties. name, defaults, appends and invariants
        /// are set afterwards, so they overwrite any additionalParams entry with the same key. Null
        /// or empty collections add nothing.
        /// </summary>
        public static JObject BaseComponentObjToJsonObj(CVInfoRetrievalService.DataContract.BaseComponentObject baseObj)
        {
            Newtonsoft.Json.Linq.JObject requesthandlerObj;

            //Add sub-request params given by developer
            if (baseObj.additionalParams != null && baseObj.additionalParams.Count > 0)
                requesthandlerObj = JObject.FromObject(baseObj.additionalParams);
            else
                requesthandlerObj = new Newtonsoft.Json.Linq.JObject();

            if (baseObj.name != null)
                requesthandlerObj["name"] = baseObj.name;

            if (baseObj.defaultParams != null && baseObj.defaultParams.Count > 0)
            {
                var defaultObj = JObject.FromObject(baseObj.defaultParams);
                requesthandlerObj["defaults"] = defaultObj;
            }

            if (baseObj.appendsParams != null && baseObj.appendsParams.Count > 0)
            {
                var appendsObj = JObject.FromObject(baseObj.appendsParams);
                requesthandlerObj["appends"] = appendsObj;
            }

            if (baseObj.invariantsParams != null && baseObj.invariantsParams.Count > 0)
            {
                var invariantObj = JObject.FromObject(baseObj.invariantsParams);
                requesthandlerObj["invariants"] = invariantObj;
            }

            return requesthandlerObj;

        }

       /// <summary>
       /// The cache key embeds the cloud id. Only a successful parse is cached, so a missing or
       /// unparsable database value is not cached and the next call queries the database again.
       /// </summary>
       public static AppMsg.IndexServerLanguage GetCloudLanguageProp(int cloudID)
        {
            string WKF = "IndexingUtil:GetCloudLanguageProp";
            AppMsg.IndexServerLanguage lang = AppMsg.IndexServerLanguage.English;
                       
            object temp = null;
            string language_Cache_Key = string.Format("LANGUAGE_FOR_CLOUD_ID{0}", cloudID);
            temp = CacheImpl.Get(language_Cache_Key, CacheImpl.CacheEntity.Language);

            if(null != temp && temp is  AppMsg.IndexServerLanguage)
            {
                LogUtil.getLogger().DebugLvl(WKF, LogUtil.DL_4, string.Format("Getting from cache with key[{0}] and value [{1}] .", language_Cache_Key, temp));
                return (AppMsg.IndexServerLanguage)(temp);
            }

            dmCloud dbCloud = new dmCloud();
            string langFromDB = dbCloud.GetIndexServerLanguageProp(cloudID);

            if(null != langFromDB)
            {
                // The parse ignores case; only on success is the value logged and added to the
                // cache.
                if (!Enum.TryParse(langFromDB, true, out lang))
                    LogUtil.getLogger().DebugLvl(WKF, LogUtil.DL_1, "Failed to parse input " + langFromDB + "  hence setting language property to English");
                else
                {
                    LogUtil.getLogger().DebugLvl(WKF, LogUtil.DL_4, string.Format("Retrieved from DB with key[{0}] and value [{1}] .", language_Cache_Key, lang));
                    CacheImpl.Add(language_Cache_Key, lang, CacheImpl.CacheEntity.Language);
                }
            }
            else
            {
                // lang keeps its English initial value on this path.
                LogUtil.getLogger().DebugLvl(WKF, LogUtil.DL_1, "No language property returned for cloud id {0} hence setting default language to English", cloudID);
            }

            return lang;
        }
    }
}
