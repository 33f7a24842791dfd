/*
 * Reads and creates data source routes through dbDataSourceRoutesHandler and turns them into shard
 * URLs. GetRoutes deserializes the XML returned in the first cell of the result into the response,
 * and CreateRoutes maps the first result row to an Error. GetShardSolrUrls builds one URL per
 * route entry on top of GetRoutes and caches lists that are not empty. DataSourceRoutesConsts
 * supplies the relative paths that the static helpers append to a client's base URL.
 */
using CVErrorMessageFramework;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using System;
using System.Collections.Generic;
using System.Data;
using XmlManagedMsg;
using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.com.pelvevel.biz.indexing
{
    public class DataSourceRoutesHandler
    {

        /// <summary>
        /// An empty or null table leaves routes null, which callers such as GetShardSolrUrls must
        /// expect.
        /// </summary>
        public DM2ContentIndexingMsg.SEGetDataSourceRoutesResp GetRoutes(DM2ContentIndexingMsg.SEGetDataSourceRoutesReq req)
        {
            DataTable res = new dbDataSourceRoutesHandler().GetRoutes(req);
            DM2ContentIndexingMsg.SEGetDataSourceRoutesResp routesResp = new DM2ContentIndexingMsg.SEGetDataSourceRoutesResp();
            if (res != null && res.Rows.Count > 0)
            {
                // Only the first column of the first row is read; it holds the whole routes
                // document as XML.
                string routesXmlResp = res.Rows[0].Field<string>(0);
                routesResp.routes = new DM2ContentIndexingMsg.SEDataSourceRoutes();
                XMLDecoder.ReadXml(routesXmlResp, routesResp.routes);
            }

            return routesResp;
        }

        /// <summary>
        /// Never throws. A missing result gives code 1002, and an exception gives 1003 with its
        /// message; otherwise the row's errorCode (0 when null) and errorMsg are returned.
        /// </summary>
        public DM2ContentIndexingMsg.Error CreateRoutes(DM2ContentIndexingMsg.SEDataSourceRoutesFDS req)
        {
            DM2ContentIndexingMsg.Error errResp = new DM2ContentIndexingMsg.Error();

            try
            {
                DataTable res = new dbDataSourceRoutesHandler().CreateRoutes(req);
                if (res != null && res.Rows.Count > 0)
                {
                    DataRow routesResp = res.Rows[0];
                    errResp.errorCode = routesResp.Field<int?>("errorCode").GetValueOrDefault();
                    errResp.errLogMessage = routesResp.Field<string>("errorMsg");
                }
                else
                {
                    errResp.errorCode = 1002;
                    errResp.errLogMessage = "No response returned";
                }
            }
            catch (Exception e)
            {
                errResp.errorCode = 1003;
                errResp.errLogMessage = e.Message;
            }

            return errResp;
        }


        public int GetRoutesCreationAttribute()
        {
            // Evaluates to 3, the bits 1 and 2 set together.
            return 0 | 1 | 2;
        }

        public List<string> GetShardSolrUrls(int multinodeDsId)
        {
            // The key is the cache define followed by an underscore and the id, so id 42 gets its
            // own entry ending in _42.
            string key = $"{CacheKeyDefines.SHARD_SOLR_URLS_FOR_MULTINODEDSID}_{multinodeDsId}";

            object val = CacheImpl.Get(key, CacheKeyDefines.SHARD_SOLR_URLS_FOR_MULTINODEDSID);

            if (val != null && val is List<string> strList)
            {
                return strList;
            }

            DM2ContentIndexingMsg.SEGetDataSourceRoutesReq req = new DM2ContentIndexingMsg.SEGetDataSourceRoutesReq();
            req.federatedDataSourceId = multinodeDsId;
            DM2ContentIndexingMsg.SEGetDataSourceRoutesResp resp = GetRoutes(req);

            var strArr = new List<string>();
            // Only the entries of the first routes group are used.
            var entries = resp.routes?.routes?[0].entries;
            if (entries != null)
            {
                foreach(var route in entries)
                {
                    // Each URL is the host, a colon and the port, then /solr/ and the core name;
                    // host node1, port 8983 and core c1 give node1:8983/solr/c1.
                    strArr.Add($"{route.routeNode.clientEntity.hostName}{":" + route.routeNode.portNumber}/solr/{route.coreName}");
                }
            }

            // Empty lists are not cached, so a later call queries the database again.
            if (strArr.Count > 0)
            {
                CacheImpl.AddToCustomEntityWithExpiry(key, strArr, CacheKeyDefines.SHARD_SOLR_URLS_FOR_MULTINODEDSID, 1200, 0);
            }

            return strArr;
        }

        /// <summary>
        /// Both helpers append a path from DataSourceRoutesConsts to the base URL for the given
        /// cloud and client.
        /// </summary>
        public static string GetSolrRouteUpdateUrl(int cloudId, int clientId) => HttpUtil.CombineUrl(SEACommonUtils.GetSolrBaseUrl(cloudId, clientId), DataSourceRoutesConsts.UPDATE_ROUTES);
        public static string GetSolrRouteDeleteUrl(int cloudId, int clientId) => HttpUtil.CombineUrl(SEACommonUtils.GetSolrBaseUrl(cloudId, clientId), DataSourceRoutesConsts.DELETE_ROUTE);
    }

    /// <summary>
    /// The constants are joined with HttpUtil.CombineUrl from api, admin and cvroutes, followed by
    /// update or route; the properties rebuild the string on each access.
    /// </summary>
    public class DataSourceRoutesConsts
    {
        private const string API = "api";
        private const string ADMIN = "admin";
        private const string CVROUTES = "cvroutes";
        private const string UPDATE = "update";
        private const string ROUTE = "route";

        public const string MULTINODE_NAME_PARAM = "multinodedsname";

        private static string ADMIN_API => HttpUtil.CombineUrl(API, ADMIN);
        public static string ADMIN_ROUTES => HttpUtil.CombineUrl(ADMIN_API, CVROUTES);
        public static string UPDATE_ROUTES => HttpUtil.CombineUrl(ADMIN_ROUTES, UPDATE);
        public static string DELETE_ROUTE => HttpUtil.CombineUrl(ADMIN_ROUTES, ROUTE);
    }
}
