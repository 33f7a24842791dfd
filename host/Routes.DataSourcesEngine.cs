/*
 * Maps URL paths of search engine calls (searching, schema and collection management, cloud
 * configuration, data posting, sync jobs, downloads and CSV exports) to Routes. The user id, and
 * for some calls the user GUID, come from the web request context. The remaining arguments come
 * from the message or are fixed values such as false or null. Calls that report their outcome
 * through a ref string or an HTTP response are repacked into a DataSourcesEngineReply, so each
 * returns a single object. The three cloud collection calls go through Reply, while the two
 * DCubeSearch calls fill error and response directly.
 */
using System.Collections.Generic;
using com.pelvevel.biz.cloud;
using com.pelvevel.biz.com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.ExportHandler;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// Packs an HTTP response into a reply: the numeric status code, and the response text,
        /// falling back to exceptionStr when responseString is null. For example, a status code of
        /// 500 with a null responseString and an exceptionStr of "timeout" gives status 500 and
        /// response "timeout". If both strings are null, response stays null.
        /// </summary>
        private static DataSourcesEngineReply Reply(DM2WebLib.HttpUtil.HttpResp resp) => new DataSourcesEngineReply { status = (int)resp.statusCode, response = resp.responseString ?? resp.exceptionStr };

        /// <summary>
        /// Returns a new table per call. The DCubeSearch routes start s at null and pass it by ref,
        /// so response stays null unless the object getInstance returns for r.type writes to it.
        /// GetSchemaFieldForHandler turns both a null and an empty fields list into null, since
        /// null?.Count &gt; 0 is false. The PostDataHandler routes parse queryParams with
        /// HttpUtility.ParseQueryString: "a=1&amp;b=2" becomes keys a and b with values "1" and
        /// "2", and a null string becomes an empty collection. UpdateNodeOperation builds a
        /// RoleOperation carrying only cloudId for the factory lookup.
        /// </summary>
        private static Dictionary<string, Route> DataSourcesEngine() => new Dictionary<string, Route>
        {
            { "/DCubeSearch/PerformSearch", Route.Of<DataSourcesEngineSearchRequest>((c, r) => { string s = null; Error e = new DCubeSearch().getInstance(r.type).PerformSearch(c.User.userId, r.handlerId, r.handlerName, r.query, r.searchRequest, ref s); return new DataSourcesEngineReply { error = e, response = s }; }) },
            { "/DCubeSearch/BuildQuery", Route.Of<DataSourcesEngineSearchRequest>((c, r) => { string s = null; Error e = new DCubeSearch().getInstance(r.type).BuildQuery(c.User.userId, r.handlerId, r.handlerName, r.query, r.searchRequest, ref s); return new DataSourcesEngineReply { error = e, response = s }; }) },
            { "/SchemaConfigHandler/GetSchemaFieldForDataSource", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new SchemaConfigHandler().GetSchemaFieldForDataSource(c.User.userId, r.datasourceId, r.retrieveDynamicField, r.retrieveInternalCopyField)) },
            { "/SchemaConfigHandler/GetSchemaFieldForHandler", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new SchemaConfigHandler().GetSchemaFieldForHandler(c.User.userId, r.handlerId, r.retrieveDynamicField, r.retrieveInternalCopyField, r.fields?.Count > 0 ? r.fields : null)) },
            { "/SchemaConfigHandler/UpdateSchema", Route.Of<ManageSchemaReq>((c, r) => new SchemaConfigHandler().UpdateSchema(c.User.userId, r)) },
            { "/SchemaConfigHandler/DeleteField", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new SchemaConfigHandler().DeleteField(c.User.userId, r.datasourceId, r.fieldName)) },
            { "/SchemaConfigHandler/UpdateSchemaAddFieldType", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new SchemaConfigHandler().UpdateSchemaAddFieldType(c.User.userId, r.datasourceId, r.fieldTypes)) },
            { "/SchemaConfigHandler/GetJDBCDrivers", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new SchemaConfigHandler().GetJDBCDrivers(r.cloudId)) },
            { "/CollectionHandler/CreateCollection", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => new CollectionHandler().CreateCollection(r.collection, c.User.userId, r.dsType)) },
            { "/CollectionHandler/GetCollections", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => new CollectionHandler().GetCollections(c.User.userId)) },
            { "/CollectionHandler/GetEngineStatsInfo", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => new CollectionHandler().GetEngineStatsInfo(r.cloudId, c.User.userId, r.dsType.ToString())) },
            { "/CloudAPI/PingCheck", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => CloudAPI.PingCheck(r.cloudId)) },
            { "/CloudAPI/CollectionExists", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => CloudAPI.CollectionExists(r.cloudId, r.collectionName)) },
            { "/CloudAPI/CreateCollection", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => Reply(CloudAPI.CreateCollection(r.cloudId, r.collectionName, r.cloudParams))) },
            { "/CloudAPI/UpdateCollection", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => Reply(CloudAPI.UpdateCollection(r.cloudId, r.collectionName, r.cloudParams))) },
            { "/CloudAPI/DeleteCollection", Route.Of<DataSourcesEngineCollectionRequest>((c, r) => Reply(CloudAPI.DeleteCollection(r.cloudId, r.collectionName, r.cloudParams))) },
            { "/SEMetaInfoHandler/getInfo", Route.Of<SEGenericMetaInfo>((c, r) => new SEMetaInfoHandler().getInfo(c.User.userId, r)) },
            { "/SECommcellHandler/GetSECommcell", Route.Of<DataSourcesEngineCommcellRequest>((c, r) => new SECommcellHandler().GetSECommcell(c.User.userId, r.commcellId, r.includeBasicInfo, r.isFlaReq)) },
            { "/SECommcellHandler/GetSECommcellWithWebconsoleUrl", Route.Of<DataSourcesEngineCommcellRequest>((c, r) => new SECommcellHandler().GetSECommcellWithWebconsoleUrl(c.User.userId, r.commcellId)) },
            { "/DataSourceRoutesHandler/CreateRoutes", Route.Of<SEDataSourceRoutesFDS>((c, r) => new DataSourceRoutesHandler().CreateRoutes(r)) },
            { "/DataSourceRoutesHandler/GetRoutes", Route.Of<SEGetDataSourceRoutesReq>((c, r) => new DataSourceRoutesHandler().GetRoutes(r)) },
            { "/DataSourceRoutesHandler/GetShardSolrUrls", Route.Of<DataSourcesEngineRoutesRequest>((c, r) => new DataSourceRoutesHandler().GetShardSolrUrls(r.multinodeDsId)) },
            { "/CloudSchemaManager/SyncSchemaInfo", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => new CloudSchemaManager().SyncSchemaInfo(c.User.userId, r.datasourceId, r.forceSync)) },
            { "/CloudSchemaManager/UpdateSchema", Route.Of<SchemaRequest>((c, r) => new CloudSchemaManager().UpdateSchema(c.User.userId, r)) },
            { "/CloudSchemaManager/UpdateConfig", Route.Of<DataSourcesJsonRequest>((c, r) => JsonConvert.SerializeObject(new CloudSchemaManager().UpdateConfig(c.User.userId, JsonConvert.DeserializeObject<ConfigRequest>(r.json)))) },
            { "/CloudSchemaManager/GetSchema", Route.Of<DataSourcesEngineSchemaRequest>((c, r) => JsonConvert.SerializeObject(new CloudSchemaManager().GetSchema(c.User.userId, r.datasourceId))) },
            { "/PostDataHandler/PostCSVData", Route.Of<DataSourcesEnginePostRequest>((c, r) => new PostDataHandler().PostCSVData(c.User.userId, r.datasourceId, r.data, System.Web.HttpUtility.ParseQueryString(r.queryParams ?? string.Empty))) },
            { "/PostDataHandler/PostJSONData", Route.Of<DataSourcesEnginePostRequest>((c, r) => new PostDataHandler().PostJSONData(c.User.userId, r.datasourceId, r.data, System.Web.HttpUtility.ParseQueryString(r.queryParams ?? string.Empty))) },
            { "/PostDataHandler/PostXMLData", Route.Of<DataSourcesEnginePostRequest>((c, r) => new PostDataHandler().PostXMLData(c.User.userId, r.datasourceId, r.data, System.Web.HttpUtility.ParseQueryString(r.queryParams ?? string.Empty))) },
            { "/CloudConfigurationFactory/UpdateCloudInfo", Route.Of<AppMsg.CloudInfo>((c, r) => CloudConfigurationFactory.GetInstance(r).UpdateCloudInfo(c.User.userId, r, false)) },
            { "/CloudConfigurationFactory/ReconfigureCloud", Route.Of<AppMsg.CloudInfo>((c, r) => CloudConfigurationFactory.GetInstance(r).ReconfigureCloud(c.User.userId, r)) },
            { "/CloudConfigurationFactory/UpdateRoles", Route.Of<AppMsg.RoleOperation>((c, r) => CloudConfigurationFactory.GetInstance(r).UpdateRoles(c.User.userId, r)) },
            { "/CloudConfigurationFactory/UpdateNodeOperation", Route.Of<AppMsg.NodeOperation>((c, r) => CloudConfigurationFactory.GetInstance(new AppMsg.RoleOperation { cloudId = r.cloudId }).UpdateNodeOperation(c.User.userId, r)) },
            { "/DatasourceStatusSync/StatusSync", Route.Of<DataSourcesEngineSyncRequest>((c, r) => new DatasourceStatusSync().StatusSync()) },
            { "/CvCloudDataMeteringSync/PerformSync", Route.Of<DataSourcesEngineSyncRequest>((c, r) => new CvCloudDataMeteringSync().PerformSync()) },
            { "/IndexServerStatsSync/SyncIndexServerStats", Route.Of<DataSourcesEngineSyncRequest>((c, r) => new IndexServerStatsSync().SyncIndexServerStats(r.indexServerClientId)) },
            { "/DCubeDownloadCrawler/DoDownload", Route.Of<DataSourcesEngineDownloadRequest>((c, r) => new DCubeDownloadCrawler().getInstance(r.type).DoDownload(c.User.userId, r.datasourceId, r.webconsoleUrl)) },
            { "/CloudUtils/CreateLegacyCloud", Route.Of<DataSourcesEngineLegacyCloudRequest>((c, r) => CloudUtils.CreateLegacyCloud(c.User.userId, c.User.userGuid, r.clientId, r.roleId, r.indexPath, r.memory, r.portNo)) },
            { "/CloudUtils/IndexServerConfigure", Route.Of<AppMsg.IndexServerInfo>((c, r) => new CloudUtils().IndexServerConfigure(c.User.userId, r)) },
            { "/ExportHandler/exportCSV", Route.Of<DataSourcesEngineExportRequest>((c, r) => new ExportHandler().exportCSV(c.User.userId, c.User.userGuid, r.solrUrl, r.coreName, r.searchRequest, null)) },
            { "/ExportHandler/exportHandlerCSV", Route.Of<DataSourcesEngineExportRequest>((c, r) => new ExportHandler().exportCSV(c.User.userId, c.User.userGuid, r.handlerId, r.searchRequest, r.type, null)) },
            { "/ExportHandler/getExportStatus", Route.Of<DataSourcesEngineExportRequest>((c, r) => new ExportHandler().getExportStatus(c.User.userId, r.handlerId, r.token)) },
        };
    }
}
