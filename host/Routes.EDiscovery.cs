/*
 * Maps URL paths of the e-discovery service (clients, security, summaries, archiving, inventories,
 * data sources, browsing and crawling) to Routes. Each route builds a new EDiscoverySvc through
 * Svc and makes one call on it. Svc ties the service to the calling user, connects its events to
 * the EDiscoveryEvents handlers and registers it with Route.Module, so the host can read the
 * service's status after the call. Arguments come from the request message, apart from fixed
 * values and SaveDatasourcesToClient, which also takes the user id from the context.
 */
using System.Collections.Generic;
using com.pelvevel.biz.Ediscovery;
using CV.WebServer.Services;
using DM2WebDB.CommServ;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// Builds a service for one request. Because each route calls this anew, event
        /// subscriptions never pile up on a shared instance across requests.
        /// </summary>
        private static EDiscoverySvc Svc(WebRequestContext c)
        {
            // The service gets a user entity filled from the context's user, with the same id,
            // name and GUID that ContainersUser copies, plus a fixed 0 as its second argument.
            EDiscoverySvc svc = new EDiscoverySvc(new CvEntitiesMsg.UserEntity { userId = c.User.userId, userName = c.User.userName, userGUID = c.User.userGuid }, 0);
            // All fourteen events are connected before Route.Module hands the service to the
            // route, so the handlers are attached before any business method runs.
            svc.SubmitCreatePseudoClient += EDiscoveryEvents.CreatePseudoClient;
            svc.SubmitCreateUser += EDiscoveryEvents.CreateUser;
            svc.DeleteUser += EDiscoveryEvents.DeleteUser;
            svc.ConfigureEdge += EDiscoveryEvents.ConfigureEdge;
            svc.GetPlanDetail += EDiscoveryEvents.GetPlanDetail;
            svc.DeleteBackupSet += EDiscoveryEvents.DeleteBackupSet;
            svc.CreateBackupSet += EDiscoveryEvents.CreateBackupSet;
            svc.CreateSubclient += EDiscoveryEvents.CreateSubclient;
            svc.DeleteSubclient += EDiscoveryEvents.DeleteSubclient;
            svc.BrowseFSClient += EDiscoveryEvents.BrowseFSClient;
            svc.DoBrowse += EDiscoveryEvents.DoBrowse;
            svc.SharepointV2Browse += EDiscoveryEvents.SharepointV2Browse;
            svc.BrowseCloudStorage += EDiscoveryEvents.BrowseCloudStorage;
            svc.SubmitWorkQueue += EDiscoveryEvents.SubmitWorkQueue;
            // Route.Module resets the service's status and stores it in the thread-static
            // Route.Made, which the host reads after the call. The generic constraint on Module
            // means EDiscoverySvc is an HttpBaseModule.
            return Route.Module(svc);
        }

        /// <summary>
        /// Returns a new table per call, keyed with the default case-sensitive comparer.
        /// "/EDiscoverySvc/GetEDiscoveryClients" and "/EDiscoverySvc/GetEdiscoveryClients" differ
        /// only in the case of one letter, so both exist as separate entries and reach different
        /// methods with different arguments. GetEdiscoveryClients passes a fixed 0 as its sixth
        /// argument, and GetEdiscoveryClientDetails passes two empty strings between nameFilter and
        /// sortBy. GetSupportedServers sends its result back as JSON text rather than as the
        /// object. Several message types serve many routes, each reading only the fields its call
        /// needs.
        /// </summary>
        private static Dictionary<string, Route> EDiscovery() => new Dictionary<string, Route>
        {
            { "/EDiscoverySvc/GetEDiscoveryClients", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClients(r.subType)) },
            { "/EDiscoverySvc/GetEDiscoveryClientProperties", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClientProperties(r.clientId, r.detailedInfo)) },
            { "/EDiscoverySvc/GetEDiscoveryClientProperties_wpr", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEDiscoveryClientProperties_wpr(r.clientId, r.detailedInfo)) },
            { "/EDiscoverySvc/SetEDiscoveryClientProperties", Route.Of<AppMsg.SetEDiscoveryClientPropertiesRequest>((c, r) => Svc(c).SetEDiscoveryClientProperties(r)) },
            { "/EDiscoverySvc/SaveDatasourcesToClient", Route.Of<AppMsg.SetEDiscoveryClientPropertiesRequest>((c, r) => Svc(c).SaveDatasourcesToClient(c.User.userId, r)) },
            { "/EDiscoverySvc/CreateEdiscoveryClient", Route.Of<AppMsg.CreatePseudoClientRequest>((c, r) => Svc(c).CreateEdiscoveryClient(r)) },
            { "/EDiscoverySvc/EDiscoveryDeleteClient", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).EDiscoveryDeleteClient(r.clientId)) },
            { "/EDiscoverySvc/EditSecurity", Route.Of<EDiscoverySecurityRequest>((c, r) => Svc(c).EditSecurity(r.security, r.appType)) },
            { "/EDiscoverySvc/EDiscoverySharePlan", Route.Of<EDiscoverySecurityRequest>((c, r) => Svc(c).EDiscoverySharePlan(r.planId, r.security)) },
            { "/EDiscoverySvc/getEDiscoverySummary", Route.Of<EDiscoverySummaryRequest>((c, r) => Svc(c).getEDiscoverySummary(r.summaryType)) },
            { "/EDiscoverySvc/getCaseManagerSummary", Route.Of<EDiscoverySummaryRequest>((c, r) => Svc(c).getCaseManagerSummary(r.summaryType, r.caseManagerList)) },
            { "/EDiscoverySvc/getRequestList", Route.Of<EDiscoverySummaryRequest>((c, r) => Svc(c).getRequestList(r.statusType)) },
            { "/EDiscoverySvc/GetEDiscoveryDatasourceStats", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).GetEDiscoveryDatasourceStats(r.id, r.type, r.start, r.count, r.search)) },
            { "/EDiscoverySvc/GetEdiscoveryClients", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEdiscoveryClients(r.datasourceType, r.clientGroupId, r.offset, r.limit, r.nameFilter, 0, r.sortBy, r.sortDir)) },
            { "/EDiscoverySvc/GetEdiscoveryClientDetails", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEdiscoveryClientDetails(r.clientId, r.includeDocCount, r.offset, r.limit, r.datasourceType, r.nameFilter, "", "", r.sortBy, r.sortDir)) },
            { "/EDiscoverySvc/GetEdiscoveryClientGroupDetails", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetEdiscoveryClientGroupDetails(r.clientGroupId, r.includeDocCount)) },
            { "/EDiscoverySvc/GetArchivedClients", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetArchivedClients()) },
            { "/EDiscoverySvc/GetArchAssociatedDatasources", Route.Of<EDiscoveryClientRequest>((c, r) => Svc(c).GetArchAssociatedDatasources()) },
            { "/EDiscoverySvc/GetArchivingSubclientsInfo", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).GetArchivingSubclientsInfo(r.datasourceId)) },
            { "/EDiscoverySvc/getArchiveSubClients", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).getArchiveSubClients(r.backupSetId, r.clientId, r.sourceSubclientId)) },
            { "/EDiscoverySvc/getArchiveRule", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).getArchiveRule(r.subclientId)) },
            { "/EDiscoverySvc/CreateInventory", Route.Of<ApiMsg.InventoryInfo>((c, r) => Svc(c).CreateInventory(r)) },
            { "/EDiscoverySvc/CreateInventoryV2", Route.Of<ApiMsg.InventoryInfo>((c, r) => Svc(c).CreateInventoryV2(r)) },
            { "/EDiscoverySvc/EditInventory", Route.Of<ApiMsg.InventoryInfo>((c, r) => Svc(c).EditInventory(r)) },
            { "/EDiscoverySvc/RemoveAssets", Route.Of<EDiscoveryInventoryRequest>((c, r) => Svc(c).RemoveAssets(r.inventoryId, r.request)) },
            { "/EDiscoverySvc/ListInventories", Route.Of<EDiscoveryInventoryRequest>((c, r) => Svc(c).ListInventories()) },
            { "/EDiscoverySvc/InventoryDetails", Route.Of<EDiscoveryInventoryRequest>((c, r) => Svc(c).InventoryDetails(r.inventoryId)) },
            { "/EDiscoverySvc/DeleteInventory", Route.Of<EDiscoveryInventoryRequest>((c, r) => Svc(c).DeleteInventory(r.inventoryId)) },
            { "/EDiscoverySvc/GetSupportedServers", Route.Of<EDiscoveryInventoryRequest>((c, r) => Newtonsoft.Json.JsonConvert.SerializeObject(Svc(c).GetSupportedServers())) },
            { "/EDiscoverySvc/CreateEDiscoveryDatasource", Route.Of<DM2ContentIndexingMsg.ClientDatasource>((c, r) => Svc(c).CreateEDiscoveryDatasource(r)) },
            { "/EDiscoverySvc/EditEDiscoveryDatasource", Route.Of<DM2ContentIndexingMsg.ClientDatasource>((c, r) => Svc(c).EditEDiscoveryDatasource(r)) },
            { "/EDiscoverySvc/DeleteEDiscoveryDatasource", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).DeleteEDiscoveryDatasource(r.clientId, r.datasourceId)) },
            { "/EDiscoverySvc/BrowseAsset", Route.Of<DM2ContentIndexingMsg.EDiscoveryBrowseReq>((c, r) => Svc(c).BrowseAsset(r)) },
            { "/EDiscoverySvc/EDiscoveryCrawl", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).EDiscoveryCrawl(r.id, r.type, r.datasourceId, r.operation)) },
            { "/EDiscoverySvc/EDiscoveryStatus", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).EDiscoveryStatus(r.datasourceId)) },
            { "/EDiscoverySvc/EDiscoveryCrawlHistory", Route.Of<EDiscoveryDatasourceRequest>((c, r) => Svc(c).EDiscoveryCrawlHistory(r.datasourceId)) },
        };
    }
}
