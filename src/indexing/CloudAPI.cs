/*
 * Sends administrative REST calls to a search cloud: ping, delete the whole cloud, create, update,
 * delete and bulk-delete collections, and check whether a collection exists. Each call resolves
 * the node base URL for a cloud id through GetActiveSolrNodeUrl, appends a path from CloudConsts,
 * and hands the request to BaseCollectionHttpHelper, which picks the HTTP verb. JSON bodies come
 * from GetModifyCollectionRequestObject, where caller params take precedence over defaults and the
 * collection name is written last. Deletions run only when
 * dmGlobalParam.HardDeleteIndexServerCollection is set; otherwise a synthetic OK response is
 * returned and an error is logged.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.role;
using com.pelvevel.biz.sea;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;


namespace com.pelvevel.biz.indexing
{

/// <summary>
/// Utility Class for the node management web service calls
/// </summary>
    public class CloudAPI
    {
        /// <summary>
        /// Checks whether http client can connect to given host cloud. 
        /// </summary>
        /// <param name="cloudId">target cloud id</param>
        /// <returns>boolean as true if can connect</returns>
        public static Boolean PingCheck(Int32 cloudId)
        {
            // The outcome depends entirely on HttpUtil.PingCheck against the node URL joined with
            // the rest and ping pieces.
            return HttpUtil.PingCheck(HttpUtil.CombineUrl(GetActiveSolrNodeUrl(cloudId), CloudConsts.REST_PING));
        }

        /// <summary>
        /// Helper method to delete the entire cloud. This API should be called by the disassociation flow.
        /// </summary>
        public static HttpUtil.HttpResp DeleteCloud(Int32 cloudId)
        {
            String url = GetActiveSolrNodeUrl(cloudId);
            HttpUtil.HttpResp httpResp = null;
            // With no resolvable URL nothing is sent; the caller gets a NotFound response carrying
            // CustomException 12709, the same shape BaseCollectionHttpHelper returns.
            if (string.IsNullOrWhiteSpace(url))
            {
                httpResp = new HttpUtil.HttpResp
                {
                    statusCode = HttpStatusCode.NotFound,
                    exception = new CustomException(12709, string.Format("Url couldnt be fetched for input cloudid {0}", cloudId))
                };
            }
            else
            {
                url = HttpUtil.CombineUrl(url, CloudConsts.ADMIN_CLOUD);
                if (dmGlobalParam.HardDeleteIndexServerCollection)
                {
                    // Calls the request-based overload directly because this DELETE has no JSON
                    // body; the timeout is ten times the configured value, e.g. 30000 ms
                    // configured gives 300000 ms.
                    httpResp = BaseCollectionHttpHelper(new HttpUtil.HttpReq
                    {
                        inputUrl = url,
                        logReq = true,
                        logResp = true,
                        timeOut = 10 * dmConf.getTimeoutInMS()
                    },
                    HttpUtil.HttpReqMethods.DELETE);
                }
                else
                {
                    // The skip returns status OK, so callers cannot tell a skipped delete from a
                    // performed one by status code alone.
                    httpResp = GetEmptyHttpResp();
                    LogUtil.getLogger().Error("CloudAPI:DeleteCloud", "Physical deletion of [{0}] is not performed as hard delete option is not enabled. Please delete manually if we need to cleanup", url);
                }
            }
            return httpResp;
        }

        /// <summary>
        /// Creates new collection with given name for the given cloud
        /// https://cwiki.apache.org/confluence/display/solr/Collections+API#CollectionsAPI-api5
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="collectionName"></param>
        /// <param name="cloudParams"></param>
        public static HttpUtil.HttpResp CreateCollection(Int32 cloudId, String collectionName, List<NameValuePair> cloudParams)
        {
            // No default params are passed, so the body holds only the caller's params plus
            // collectionName.
            return ModifyCollection(cloudId, CloudConsts.ADMIN_COLLECTION, collectionName, cloudParams, null, HttpUtil.HttpReqMethods.PUT);
        }

        /// <summary>
        /// Updates the existing collection with given name with new cloud params
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="collectionName"></param>
        /// <param name="cloudParams"></param>
        public static HttpUtil.HttpResp UpdateCollection(Int32 cloudId, String collectionName, List<NameValuePair> cloudParams)
        {
            // Sent as POST to the collection path extended with the modify piece.
            return ModifyCollection(cloudId, CloudConsts.UPDATE_COLLECTION, collectionName, cloudParams, null, HttpUtil.HttpReqMethods.POST);
        }

        /// <summary>
        /// Deletes data and collection from the solr
        /// https://cwiki.apache.org/confluence/display/solr/Collections+API#CollectionsAPI-api4
        /// Note - Deletion is performed only when the hard delete option is enabled
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="collectionName"></param>
        /// <param name="cloudParams"></param>
        public static HttpUtil.HttpResp DeleteCollection(Int32 cloudId, String collectionName, List<NameValuePair> cloudParams)
        {
            HttpUtil.HttpResp resp = null;
            if (dmGlobalParam.HardDeleteIndexServerCollection)
            {
                // Defaults are deleteDataDir=False and configName=collectionName; any of these the
                // caller supplies in cloudParams win, because defaults only fill keys still
                // missing.
                var defaultParams = GetDefaultDeleteCollectionParam(collectionName);
                resp = ModifyCollection(cloudId, CloudConsts.ADMIN_COLLECTION, collectionName, cloudParams, defaultParams, HttpUtil.HttpReqMethods.DELETE);
            }
            else
            {
                // Same synthetic OK response as DeleteCloud, with the skipped collection and cloud
                // logged.
                resp = GetEmptyHttpResp();
                LogUtil.getLogger().Error("CloudAPI:DeleteCollection", "Physical deletion of collection [{0}] in cloud [{1}] is not performed as hard delete option is not enabled. Please delete manually if we need to cleanup", collectionName, cloudId);
            }
            return resp;
        }

        /// <summary>
        /// Deletes list of collections
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="collectionInfos"></param>
        /// <param name="customParams">Colleciton Name, List of params</param>
        public static HttpUtil.HttpResp DeleteBulkCollections(Int32 cloudId, List<dmCloud.InternalCloudCollectionInfo> collectionInfos, Dictionary<String, List<NameValuePair>> customParams)
        {
            HttpUtil.HttpResp resp = null;
            if (dmGlobalParam.HardDeleteIndexServerCollection)
            {
                // All collections go into one JSON array sent as a single DELETE; a null
                // collectionInfos still sends a request, with an empty array body.
                JArray jArray = new JArray();
                if (collectionInfos != null)
                {
                    var deleteDirectoryDesc = CloudConsts.EDeleteCollectionProperty.DeleteDataDirectory.Description();
                    collectionInfos.ForEach((info) =>
                    {
                        // When customParams has an entry, that caller-owned list itself is used,
                        // so the deleteDataDir entry added below is appended to the caller's list.
                        var cloudParams = (customParams != null && customParams.ContainsKey(info.CollectionName)) ? customParams[info.CollectionName] : new List<NameValuePair>();
                        // When no role collection is found for the source and subsource types, no
                        // deleteDataDir is added here and the default False applies.
                        var roleCollection = RoleCreationMap.GetInstance().GetRoleCollection(info.SourceType, info.SubsourceType);
                        var defaultParam = GetDefaultDeleteCollectionParam(info.CollectionName);
                        if (roleCollection != null)
                        {
                            // Only added when the caller gave no deleteDataDir (name compared
                            // case-insensitively); the value is the negation of PersistIndex, so
                            // PersistIndex true gives "False" and keeps the data directory, false
                            // gives "True".
                            if (!cloudParams.Exists(item => item.name.Equals(deleteDirectoryDesc, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                cloudParams.Add(new NameValuePair()
                                {
                                    name = CloudConsts.EDeleteCollectionProperty.DeleteDataDirectory.Description(),
                                    value = (!roleCollection.PersistIndex).ToString()
                                });
                            }
                        }
                        // Precedence per collection is caller or role param, then default, then
                        // collectionName forced last.
                        JObject cloud = GetModifyCollectionRequestObject(info.CollectionName, cloudParams, defaultParam);
                        jArray.Add(cloud);
                    });
                }
                resp = BaseCollectionHttpHelper(cloudId, CloudConsts.DELETE_BULK_COLLECTION, jArray.ToString(), HttpUtil.HttpReqMethods.DELETE);
            }
            else
            {
                resp = GetEmptyHttpResp();
                // A null collectionInfos logs an empty name list instead of throwing.
                LogUtil.getLogger().Error("CloudAPI:DeleteBulkCollections", "Physical deletion of collections [{0}] in cloud [{1}] are not performed as hard delete option is not enabled. Please delete manually if we need to cleanup", String.Join(",", collectionInfos?.Select(item => item.CollectionName)?.ToArray() ?? new string[] { }), cloudId);
            }
            return resp;
        }

        /// <summary>
        /// checks if the given collection exists or not
        /// </summary>
        /// <param name="cloudId"></param>
        /// <param name="collectionName"></param>
        public static Boolean CollectionExists(Int32 cloudId, String collectionName)
        {
            // Returns false on every failure path: no URL, non-OK status, empty body, missing
            // response property, or a value that is not "true".
            Boolean exists = false;
            String url = GetActiveSolrNodeUrl(cloudId);
            if (String.IsNullOrWhiteSpace(url))
            {
                LogUtil.getLogger().DebugLvl("CloudAPI:CollectionExists", 2, String.Format("Url couldnt be fetched for input cloudid {0}", cloudId));
                return exists;
            }
            // The EXISTS piece carries a {0} placeholder, filled here with the collection name
            // after the paths are joined.
            url = HttpUtil.CombineUrl(url, String.Format(CloudConsts.EXISTS_COLLECTION, collectionName));
            HttpUtil.HttpResp httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = url });
            if (httpResp.statusCode == HttpStatusCode.OK)
            {
                // JObject.Parse throws on a non-JSON body, and that exception is not caught here.
                JObject respObj = String.IsNullOrWhiteSpace(httpResp.responseString) ? null : JObject.Parse(httpResp.responseString);
                if (respObj != null && respObj[SeaConstants.SEARESTRespConsts.response.ToString()] != null)
                {
                    // Expects a body like {"response":{"books":true}}; for collectionName "books"
                    // the token prints "True", which matches Boolean.TrueString ignoring case, so
                    // the result is true.
                    JToken responseToken = respObj[SeaConstants.SEARESTRespConsts.response.ToString()][collectionName];
                    if (responseToken != null && Boolean.TrueString.Equals(responseToken.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        exists = true;
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Get colleciton url
        /// </summary>
        /// <returns></returns>
        public static String GetCollectionUrl(Int32 cloudId, String collectionName)
        {
            // Returns null rather than an empty string when no URL resolves; this check uses
            // IsNullOrEmpty, so a whitespace-only URL still gets combined.
            if (!string.IsNullOrEmpty(GetActiveSolrNodeUrl(cloudId)))
            {
                return HttpUtil.CombineUrl(GetActiveSolrNodeUrl(cloudId), collectionName);
            }
            return null;
        }

        /// <summary>
        /// Get Node url, can be used when need to perfrom on node level actions
        /// </summary>
        /// <returns></returns>
        public static String GetActiveSolrNodeUrl(Int32 cloudId)
        {
            // Every URL built in this class starts from this delegation to
            // AnalyticsEngineImpl.GetLeaderNodeSolrUrl.
            return AnalyticsEngineImpl.GetLeaderNodeSolrUrl(cloudId);
        }

        /// <summary>
        /// Utility method to perfrom collection modify operations.
        /// </summary>
        /// <returns></returns>
        private static HttpUtil.HttpResp ModifyCollection(Int32 cloudId, String suffixUrl, String collectionName, List<NameValuePair> cloudParams, List<NameValuePair> defaultParams, HttpUtil.HttpReqMethods httpMethod)
        {
            // Shared by create, update and single delete; only the path, default params and verb
            // differ between them.
            JObject jObj = GetModifyCollectionRequestObject(collectionName, cloudParams, defaultParams);
            return BaseCollectionHttpHelper(cloudId, suffixUrl, jObj.ToString(), httpMethod);
        }

        /// <summary>
        /// Utlity method which processes the request and retuns the http resp object. Note: This will use hostname mapping to pick the hostname, hence provide solrnode here and not solrcloud host
        /// </summary>
        /// <param name="cloudId">target cloud id</param>
        /// <param name="suffixUrl">suffix to be used for endpoint eg: rest/ping is given as suffix and default port + rest will be added</param>
        /// <param name="jsonInfo">request json</param>
        /// <param name="httpMethod">request method - put, post or delete</param>
        /// <returns></returns>
        private static HttpUtil.HttpResp BaseCollectionHttpHelper(Int32 cloudId, string suffixUrl, string jsonInfo, HttpUtil.HttpReqMethods httpMethod)
        {
            // Resolves the URL per call, so no node URL is cached between requests.
            String url = GetActiveSolrNodeUrl(cloudId);
            if (string.IsNullOrWhiteSpace(url))
            {
                return new HttpUtil.HttpResp
                {
                    statusCode = HttpStatusCode.NotFound,
                    exception = new CustomException(12709, string.Format("Url couldnt be fetched for input cloudid {0}", cloudId))
                };
            }
            // Bodies are marked application/json, request and response are logged, and the timeout
            // is the single configured value, unlike the tenfold one in DeleteCloud.
            return BaseCollectionHttpHelper(new HttpUtil.HttpReq
            {
                inputUrl = HttpUtil.CombineUrl(url, suffixUrl),
                bodyData = jsonInfo,
                contentType = "application/json",
                logReq = true,
                logResp = true,
                timeOut = dmConf.getTimeoutInMS()
            },
            httpMethod);
        }

        /// <summary>
        /// Utlity method which processes the request and retuns the http resp object
        /// </summary>
        /// <param name="httpReq">request to send</param>
        /// <param name="httpMethod">request method - put, post or delete</param>
        /// <returns></returns>
        private static HttpUtil.HttpResp BaseCollectionHttpHelper(HttpUtil.HttpReq httpReq, HttpUtil.HttpReqMethods httpMethod)
        {
            HttpUtil.HttpResp httpResp = null;
            // Any verb other than DELETE, PUT or POST leaves httpResp null, and null is what the
            // caller receives.
            switch (httpMethod)
            {
                case HttpUtil.HttpReqMethods.DELETE:
                    httpResp = HttpUtil.HttpDelete(httpReq);
                    break;
                case HttpUtil.HttpReqMethods.PUT:
                    httpResp = HttpUtil.HttpPutString(httpReq);
                    break;
                case HttpUtil.HttpReqMethods.POST:
                    httpResp = HttpUtil.HttpPostString(httpReq);
                    break;
                default:
                    break;
            }
            return httpResp;
        }

        /// <summary>
        /// A new list is built on every call, so callers can add to it without touching other
        /// requests.
        /// </summary>
        private static List<NameValuePair> GetDefaultDeleteCollectionParam(string collectionName)
        {
            return new List<NameValuePair>()
            {
                new NameValuePair()
                {
                    name = CloudConsts.EDeleteCollectionProperty.DeleteDataDirectory.Description(),
                    value = Boolean.FalseString
                },
                new NameValuePair()
                {
                    name = CloudConsts.ECollectionProperty.CoreConfigName.Description(),
                    value = collectionName
                }
            };
        }

        /// <summary>
        /// Example: cloudParams [deleteDataDir=True], defaults [deleteDataDir=False,
        /// configName=c1], name c1 gives
        /// {"deleteDataDir":"True","configName":"c1","collectionName":"c1"}.
        /// </summary>
        private static JObject GetModifyCollectionRequestObject(string collectionName, List<NameValuePair> cloudParams, List<NameValuePair> defaultParams)
        {
            JObject jObj = new JObject();
            if (cloudParams != null && cloudParams.Any())
            {
                // Duplicate names in cloudParams overwrite each other, so the last one in the list
                // wins.
                cloudParams.ForEach(item => jObj[item.name] = item.value);
            }
            if (defaultParams != null && defaultParams.Any())
            {
                defaultParams.ForEach(item =>
                {
                    // A key already set from cloudParams is kept, which is what lets caller values
                    // override defaults.
                    if (jObj[item.name] == null)
                    {
                        jObj[item.name] = item.value;
                    }
                });
            }
            // Written last, so a collectionName supplied in either list is always replaced by the
            // method argument.
            jObj[CloudConsts.COLLECTION_PARAM] = collectionName;
            return jObj;
        }

        /// <summary>
        /// Used by the delete paths when hard delete is off; the OK status and fixed text mark that
        /// no request was sent.
        /// </summary>
        private static HttpUtil.HttpResp GetEmptyHttpResp()
        {
            return new HttpUtil.HttpResp
            {
                statusCode = HttpStatusCode.OK,
                responseString = "Default http response"
            };
        }
    }

    /// <summary>
    /// Private path pieces are combined by the properties below; the two public names are the JSON
    /// keys also used in the enum Description attributes.
    /// </summary>
    public class CloudConsts
    {
        private const String REST = "rest";
        private const String API = "api";
        private const String ADMIN = "admin";
        private const String COLLECTION = "collection";
        private const String CLOUD = "cloud";
        private const String UPDATE = "modify";
        private const String DELETE_BULK = "all";
        private const String EXISTS = "exists/{0}";
        private const String PING = "ping";
        public const String COLLECTION_PARAM = "collectionName";
        public const String CONFIG_PARAM = "configName";

        /// <summary>
        /// Built on each access through HttpUtil.CombineUrl, so every admin path shares the api and
        /// admin prefix; for example, DELETE_BULK_COLLECTION extends the collection path with the
        /// all piece.
        /// </summary>
        private static String ADMIN_API { get { return HttpUtil.CombineUrl(API, ADMIN); } }
        public static String ADMIN_COLLECTION { get { return HttpUtil.CombineUrl(ADMIN_API, COLLECTION); } }
        public static String ADMIN_CLOUD { get { return HttpUtil.CombineUrl(ADMIN_API, CLOUD); } }
        public static String UPDATE_COLLECTION { get { return HttpUtil.CombineUrl(ADMIN_COLLECTION, UPDATE); } }
        public static String DELETE_BULK_COLLECTION { get { return HttpUtil.CombineUrl(ADMIN_COLLECTION, DELETE_BULK); } }
        public static String REST_PING { get { return HttpUtil.CombineUrl(REST, PING); } }
        public static String EXISTS_COLLECTION { get { return HttpUtil.CombineUrl(ADMIN_COLLECTION, EXISTS); } }

        /// <summary>
        /// Each Description value is the JSON property name for that setting; callers read it with
        /// Description(), as GetDefaultDeleteCollectionParam does for configName.
        /// </summary>
        public enum ECollectionProperty
        {
            [Description(COLLECTION_PARAM)]
            CollectionName,
            [Description(CONFIG_PARAM)]
            CoreConfigName,
            [Description("router.field")]
            DocumentRoutingField,
            [Description("baseDataDir")]
            BaseDataDir,
            [Description("relativeDataDir")]
            RelativeDataDir,
            [Description("numberOfShards")]
            ShardsCount,
            [Description("replicationFactor")]
            ReplicationFactor,
            [Description("maxShardsPerNode")]
            MaxShardsPerNode,
            [Description("shuffle")]
            Shuffle,
            [Description("createNodeSet")]
            CreateNodeSet
        }

        /// <summary>
        /// Property names accepted in delete request bodies; deleteDataDir is the one set from
        /// defaults and from PersistIndex in DeleteBulkCollections.
        /// </summary>
        public enum EDeleteCollectionProperty
        {
            [Description(COLLECTION_PARAM)]
            CollectionName,
            [Description(CONFIG_PARAM)]
            CoreConfigName,
            [Description("deleteDataDir")]
            DeleteDataDirectory
        }
    }
}
