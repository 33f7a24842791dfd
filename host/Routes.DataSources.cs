/*
 * Maps URL paths of data source, crawl job, analytics job, entity, connection, sharing and search
 * view calls to Routes. These take the user id from the web request context and the other
 * arguments from the message. Calls with ref arguments return a tuple of the result and the
 * message field the callee wrote. That field is read after the call, because tuple elements are
 * evaluated left to right. SearchHandler routes pass their handler through Route.Module, which
 * resets its status and records it for the host. Routes taking a json string deserialize it into a
 * typed object and return the result serialized as JSON text.
 */
using System.Collections.Generic;
using AppMsg;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// Builds a fresh table per call; a duplicate path would throw ArgumentException during
        /// initialization. GetStatus turns the job id into text only when it is positive: jobId 42
        /// gives "42", while 0 or a negative id gives an empty string.
        /// BackedUpDatasourceCrawlJobManager receives PlanConfig.Unknown, while
        /// FileAnalyticsJobManager receives the message's planConfig. GetDataSourceInfo passes a
        /// fixed true. GetFederatedSearchViewInfos serializes a two-element tuple, which
        /// Newtonsoft.Json writes as Item1 and Item2, since the element names exist only at compile
        /// time. GetEntitiesBySensitivity reads nothing from its message.
        /// </summary>
        private static Dictionary<string, Route> DataSources() => new Dictionary<string, Route>
        {
            { "/DatasourceHandler/CreateDatasource", Route.Of<CreateDataSourceReq>((c, r) => new DatasourceHandler().CreateDatasource(r, c.User.userId)) },
            { "/DatasourceHandler/CreateCloudDatasource", Route.Of<DataSourcesCreateRequest>((c, r) => new DatasourceHandler().CreateCloudDatasource(r.req, r.collectionInternalReq, c.User.userId)) },
            { "/DatasourceHandler/CreateDataSourceWrap", Route.Of<DataSourcesCreateRequest>((c, r) => (new DatasourceHandler().CreateDataSourceWrap(r.req, c.User.userId, ref r.respError), r.respError)) },
            { "/DatasourceHandler/GetDataSources", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSources(c.User.userId, r.datasourceId, r.coreId, r.type, r.summary, dsList: r.dsList)) },
            { "/DatasourceHandler/GetDataSourceInfo", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceInfo(c.User.userId, r.datasourceId, true)) },
            { "/DatasourceHandler/GetDataSourcesBasicInfo", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourcesBasicInfo(c.User.userId, r.datasourceId, r.coreId, r.dsType, r.cloudId)) },
            { "/DatasourceHandler/GetDataSourceId", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceId(c.User.userId, r.datasourceName)) },
            { "/DatasourceHandler/GetDataSourceProperty", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().GetDataSourceProperty(r.datasourceId, r.propertyName)) },
            { "/DatasourceHandler/UpdateDSExternalProperty", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().UpdateDSExternalProperty(c.User.userId, r.datasourceId, r.properties)) },
            { "/DatasourceHandler/MarkDSForDeletion", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().MarkDSForDeletion(c.User.userId, r.datasourceId)) },
            { "/DatasourceHandler/DeleteDatasource", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().DeleteDatasource(c.User.userId, r.datasourceId, r.coreId, r.forceDelete)) },
            { "/DatasourceHandler/DeleteOrphanCollection", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().DeleteOrphanCollection(c.User.userId, r.coreId)) },
            { "/DatasourceHandler/DeleteCloudDataSource", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().DeleteCloudDataSource(c.User.userId, r.cloudId)) },
            { "/DatasourceHandler/DeleteDatasourceData", Route.Of<DataSourcesRequest>((c, r) => new DatasourceHandler().DeleteDatasourceData(c.User.userId, r.datasourceId, r.deleteQuery, r.deleteOnlyDataSourceData)) },
            { "/DatasourceHandler/JobOperation", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().JobOperation(c.User.userId, r.datasourceId, r.stopJob, r.jobId, r.jobOp)) },
            { "/DatasourceHandler/GetStatus", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetStatus(c.User.userId, r.datasourceId, r.jobId > 0 ? r.jobId.ToString() : "")) },
            { "/DatasourceHandler/GetDataSourceHistory", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetDataSourceHistory(c.User.userId, r.datasourceId)) },
            { "/DatasourceHandler/SetStatus", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().SetStatus(r.datasourceId, c.User.userId, r.jsonData)) },
            { "/DatasourceHandler/GetDataSourceJobInfo", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetDataSourceJobInfo(c.User.userId, r.datasourceId, r.category, r.jobIds)) },
            { "/CloudAppDatasourceCrawlJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new CloudAppDatasourceCrawlJobManager(c.User.userId, r.datasourceId, r.localeId, r.subclientIdList).LauchJob()) },
            { "/DBAnalyticsDatasourceCrawlJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new DBAnalyticsDatasourceCrawlJobManager(c.User.userId, r.datasourceId, r.localeId).LauchJob()) },
            { "/BackedUpDatasourceCrawlJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new BackedUpDatasourceCrawlJobManager(c.User.userId, r.datasourceId, r.localeId, PlanConfig.Unknown, r.subclientIdList).LauchJob()) },
            { "/FileAnalyticsJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new FileAnalyticsJobManager(c.User.userId, r.datasourceId, r.localeId, r.planConfig, r.entityId, r.entityType, r.subclientIdList).LauchJob()) },
            { "/ImportIndexJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new ImportIndexJobManager(c.User.userId, r.datasourceId, r.localeId).LauchJob()) },
            { "/ImportIndexExchangeJobManager/LauchJob", Route.Of<DataSourcesCrawlRequest>((c, r) => new ImportIndexExchangeJobManager(c.User.userId, r.datasourceId, r.localeId).LauchJob()) },
            { "/DatasourceCrawlStatus/GetDSJobResponse", Route.Of<DataSourcesCrawlRequest>((c, r) => new DatasourceCrawlStatus(c.User.userId, r.datasourceId, r.localeId).GetDSJobResponse()) },
            { "/DatasourceHandler/UpdateSchedule", Route.Of<SEDataSource>((c, r) => new DatasourceHandler().UpdateSchedule(c.User.userId, r)) },
            { "/DatasourceHandler/PerformSearch", Route.Of<DataSourcesEngineQueryRequest>((c, r) => (new DatasourceHandler().PerformSearch(c.User.userId, r.datasourceId, r.handler, r.query, r.searchRequest, ref r.searchResponse), r.searchResponse)) },
            { "/DatasourceHandler/PerformLukeHandler", Route.Of<DataSourcesEngineQueryRequest>((c, r) => (new DatasourceHandler().PerformLukeHandler(c.User.userId, r.datasourceId, r.query, ref r.searchResponse), r.searchResponse)) },
            { "/DatasourceHandler/GetPushCounter", Route.Of<DataSourcesEngineQueryRequest>((c, r) => new DatasourceHandler().GetPushCounter(c.User.userId, r.datasourceId)) },
            { "/DatasourceHandler/GetUploadInfoPath", Route.Of<DataSourcesEngineQueryRequest>((c, r) => new DatasourceHandler().GetUploadInfoPath(c.User.userId, r.cloudId, r.datasourceId, r.parentFolder)) },
            { "/DatasourceHandler/CreateMathAnalyticsJob", Route.Of<AnalyticsJobRequest>((c, r) => new DatasourceHandler().CreateMathAnalyticsJob(c.User.userId, r)) },
            { "/DatasourceHandler/EditMathAnalyticsJob", Route.Of<AnalyticsJobRequest>((c, r) => new DatasourceHandler().EditMathAnalyticsJob(c.User.userId, r)) },
            { "/DatasourceHandler/StartMathAnalyticsJob", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().StartMathAnalyticsJob(c.User.userId, r.datasourceId, r.analyticsJobId)) },
            { "/DatasourceHandler/DeleteMathAnalyticsJob", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().DeleteMathAnalyticsJob(c.User.userId, r.datasourceId, r.analyticsJobId)) },
            { "/DatasourceHandler/GetMathAnalyticsJobDetails", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetMathAnalyticsJobDetails(c.User.userId, r.datasourceId)) },
            { "/DatasourceHandler/GetMathAnalyticsJobConfig", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetMathAnalyticsJobConfig(c.User.userId, r.datasourceId, r.analyticsJobId)) },
            { "/DatasourceHandler/GetMathAnalyticsJobStatus", Route.Of<DataSourcesJobRequest>((c, r) => new DatasourceHandler().GetMathAnalyticsJobStatus(c.User.userId, r.datasourceId, r.analyticsJobId)) },
            { "/DatasourceHandler/GetEntity", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().GetEntity(c.User.userId, r.entityId, r.getDisabled, r.entityType)) },
            { "/DatasourceHandler/UpdateEntityById", Route.Of<DataSourcesEntityRequest>((c, r) => (new DatasourceHandler().UpdateEntityById(c.User.userId, r.entityId, r.entityDetails, r.operationType, ref r.errorCode, ref r.errorMsg), r.errorCode, r.errorMsg)) },
            { "/DatasourceHandler/GetEntitiesBySensitivity", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().GetEntitiesBySensitivity()) },
            { "/DatasourceHandler/GetReportHandlers", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().GetReportHandlers(r.reportId)) },
            { "/DatasourceHandler/GetHandlerByHandlerName", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().GetHandlerByHandlerName(c.User.userId, r.datasourceId, r.handlerName)) },
            { "/DatasourceHandler/GetApplicationDetails", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().GetApplicationDetails(r.datasourceType)) },
            { "/DatasourceHandler/UpdateConnection", Route.Of<SEConnectionProperty>((c, r) => new DatasourceHandler().UpdateConnection(r, c.User.userId)) },
            { "/DatasourceHandler/Getconnections", Route.Of<DataSourcesEntityRequest>((c, r) => new DatasourceHandler().Getconnections(c.User.userId, r.connectionId)) },
            { "/DatasourceHandler/SharingHandler", Route.Of<UpdateSecurityAssociationRequest>((c, r) => new DatasourceHandler().SharingHandler(c.User.userId, r)) },
            { "/DatasourceHandler/SharingDataSource", Route.Of<UpdateSecurityAssociationRequest>((c, r) => new DatasourceHandler().SharingDataSource(c.User.userId, r)) },
            { "/DatasourceHandler/SharingCVApp", Route.Of<UpdateSecurityAssociationRequest>((c, r) => new DatasourceHandler().SharingCVApp(c.User.userId, r)) },
            { "/DatasourceHandler/SharingReport", Route.Of<UpdateSecurityAssociationRequest>((c, r) => new DatasourceHandler().SharingReport(c.User.userId, r)) },
            { "/SearchHandler/GetSearchViews", Route.Of<DataSourcesViewRequest>((c, r) => Route.Module(new SearchHandler()).GetSearchViews(c.User.userId, r.datasourceId, r.viewId, r.startOffset, r.batchCount)) },
            { "/SearchHandler/UpdateSearchView", Route.Of<SESearchView>((c, r) => Route.Module(new SearchHandler()).UpdateSearchView(c.User.userId, r)) },
            { "/SearchHandler/saveHandlerInfo", Route.Of<DataSourcesJsonRequest>((c, r) => JsonConvert.SerializeObject(Route.Module(new SearchHandler()).saveHandlerInfo(c.User.userId, JsonConvert.DeserializeObject<SearchHandlerInfo>(r.json)))) },
            { "/SearchHandler/GetHandlers", Route.Of<DataSourcesViewRequest>((c, r) => JsonConvert.SerializeObject(Route.Module(new SearchHandler()).GetHandlers(c.User.userId, r.datasourceId, r.viewId, r.startOffset, r.batchCount))) },
            { "/SearchHandler/GetDefaultHandler", Route.Of<DataSourcesViewRequest>((c, r) => JsonConvert.SerializeObject(Route.Module(new SearchHandler()).GetDefaultHandler(c.User.userId, r.datasourceId))) },
            { "/SearchHandler/GetHandlerByHandlerName", Route.Of<DataSourcesViewRequest>((c, r) => JsonConvert.SerializeObject(Route.Module(new SearchHandler()).GetHandlerByHandlerName(c.User.userId, r.datasourceId, r.handlerName))) },
            { "/SearchHandler/saveFederatedInfo", Route.Of<DataSourcesJsonRequest>((c, r) => JsonConvert.SerializeObject(Route.Module(new SearchHandler()).saveFederatedInfo(c.User.userId, JsonConvert.DeserializeObject<FederatedSearchInfo>(r.json)))) },
            { "/SearchHandler/GetFederatedSearchViewInfos", Route.Of<DataSourcesViewRequest>((c, r) => JsonConvert.SerializeObject((Route.Module(new SearchHandler()).GetFederatedSearchViewInfos(c.User.userId, r.viewId, r.federatedViewName, ref r.query), r.query))) },
            { "/SearchHandler/GetReportsViews", Route.Of<DataSourcesViewRequest>((c, r) => Route.Module(new SearchHandler()).GetReportsViews(c.User.userId, r.datasourceId, r.viewId, r.startOffset, r.batchCount)) },
            { "/SearchHandler/UpdateReportView", Route.Of<SESearchView>((c, r) => Route.Module(new SearchHandler()).UpdateReportView(c.User.userId, r)) },
            { "/SearchHandler/DeleteSESearchView", Route.Of<DataSourcesViewRequest>((c, r) => Route.Module(new SearchHandler()).DeleteSESearchView(c.User.userId, r.statusType, r.viewId)) },
        };
    }
}
