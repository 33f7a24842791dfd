/*
 * Builds the single path-to-Route table that the host dispatches on by merging the dictionary of
 * each area's part, and defines the general routes together with the helpers they share. Most
 * general handlers create their business object for each call and take the user id, name or GUID
 * from the request context; User builds the user entity, and Store wraps that entity in a
 * StoreAppHandler. Most command routes also pass a HandleXMLReqInterface built from the user id,
 * and adding, updating or running a command also passes BaseUri, which is read from the
 * WebServiceURL environment variable at each use. Handlers written as a block answer either null
 * after the call or the request object with its results written into it.
 */
using System.Collections.Generic;
using DM2WebLib;
using com.pelvevel.biz.AddressBook;
using com.pelvevel.biz.commands;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.jobStatus;
using com.pelvevel.biz.objectServer;
using com.pelvevel.biz.queue;
using com.pelvevel.biz.Routing;
using com.pelvevel.biz.security;
using com.pelvevel.biz.softwarestore;
using com.pelvevel.biz.webreports;
using com.pelvevel.biz.webanalytics;
using CV.WebServer.Services;

namespace com.pelvevel.biz.host
{
    /// <summary>
    /// The jobs the host serves: one POST route per business call, named after it, a part per area of the jobs.
    /// </summary>
    public static partial class Routes
    {
        /// <summary>
        /// Table is a static readonly field, so it is built once, when Routes is first used, and
        /// every part method runs at that moment. A path found in two parts makes Join throw there,
        /// and later accesses to Routes then fail with TypeInitializationException.
        /// </summary>
        public static readonly Dictionary<string, Route> Table = Join(General(), Search(), SearchIndex(), DataSources(), DataSourcesEngine(), EDiscovery(), EDiscoveryTasks(), Restore(), Containers());

        /// <summary>
        /// Join copies every part into a new dictionary with Add, which throws ArgumentException on
        /// a repeated key instead of letting a later part replace an earlier one. For example,
        /// /SearchImpl/GetCIResults and /SearchWrapper/GetCIResults are different keys, so the two
        /// coexist.
        /// </summary>
        private static Dictionary<string, Route> Join(params Dictionary<string, Route>[] parts)
        {
            // The default string comparer is ordinal and case-sensitive, so a lookup in Table must
            // match the path's casing exactly; /searchimpl/search does not find
            // /SearchImpl/Search.
            Dictionary<string, Route> table = new Dictionary<string, Route>();
            // Parts are copied in argument order, General first, so when a duplicate occurs it is
            // the later copy of the path that triggers the throw.
            foreach (Dictionary<string, Route> part in parts)
                foreach (KeyValuePair<string, Route> route in part)
                    table.Add(route.Key, route.Value);
            // Because Add never overwrites, the merged count equals the sum of the part counts.
            return table;
        }

        // The base URI of the commands service on this program (Program.Start sets WebServiceURL from WebServicePort): the scheduled HTTP callback of a
        // command calls it with ApiName ExecuteCommand, that is the route /Commands/ExecuteCommand.
        private static string BaseUri => System.Environment.GetEnvironmentVariable("WebServiceURL") + "/Commands";

        /// <summary>
        /// A new entity is built for each call and carries only id, name and GUID from the
        /// request's user, while the other UserEntity members keep their defaults.
        /// </summary>
        private static CvEntitiesMsg.UserEntity User(WebRequestContext context)
        {
            // These three fields match the entity that Tasks builds for the TaskManager routes, so
            // a field added here is not added there.
            return new CvEntitiesMsg.UserEntity { userId = context.User.userId, userName = context.User.userName, userGUID = context.User.userGuid };
        }

        /// <summary>
        /// Each StoreAppHandler route gets its own handler, so nothing set on one request's handler
        /// reaches another request.
        /// </summary>
        private static StoreAppHandler Store(WebRequestContext context)
        {
            // Only userEntity is set on RequestData, and its other members keep their defaults.
            return new StoreAppHandler(new RequestData { userEntity = User(context) });
        }

        /// <summary>
        /// In the block handlers, CreateUser fills username and userId by ref and stores its return
        /// in result, while AddUserIntoUserGroup stores 0 when the call returns true and 1 when it
        /// returns false, filling errorString by ref. The command routes cast userId to uint, which
        /// in an unchecked context turns -1 into 4294967295. ExecuteCommand takes nothing from the
        /// context, only commandId, jobId and loginToken, matching the callback that BaseUri
        /// describes. The two JobStatus sync paths call SyncDM2JobStatus overloads chosen by
        /// userGUID or by resultSetIds.
        /// </summary>
        private static Dictionary<string, Route> General() => new Dictionary<string, Route>
        {
            { "/DataServiceImpl/GetData", Route.Of<DM2ContentIndexingMsg.DataServiceReq>((c, r) => new DataServiceImpl().GetData(r)) },
            { "/SearchPreference/SaveSearchPeference", Route.Of<DM2ContentIndexingMsg.SearchParamPreference>((c, r) => new SearchPreference().SaveSearchPeference(r)) },
            { "/NameSuggestion/GetSuggestion", Route.Of<GetSuggestionRequest>((c, r) => new NameSuggestion().GetSuggestion(r.name, r.offset, r.pageSize)) },
            { "/ObjectServer/GetObjectServers", Route.Of<GetObjectServersRequest>((c, r) => new ObjectServer().GetObjectServers(c.User.userGuid, r.serviceType)) },
            { "/WebReports/WebReports_GenericHandler", Route.Of<GenericHandlerRequest>((c, r) => new WebReports().WebReports_GenericHandler(r.request, c.User.userId, r.requestType)) },
            { "/MessageRouter/RouteMessage", Route.Of<RouteMessageRequest>((c, r) => MessageRouter.RouteMessage(r.contextId, r.actionId, r.methodArgs)) },
            { "/ActiveMQHandler/AddToQueue", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().AddToQueue(r.queueName, r.id)) },
            { "/ActiveMQHandler/Add", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().Add(r.queueName, r.message)) },
            { "/ActiveMQHandler/Update", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().Update(r.queueName, r.status, r.message)) },
            { "/ActiveMQHandler/AddMessage", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().AddMessage(r.queueName, r.id, r.message)) },
            { "/ActiveMQHandler/GetMessage", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().GetMessage(r.queueName, r.id)) },
            { "/ActiveMQHandler/GetMessages", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().GetMessages(r.queueName)) },
            { "/ActiveMQHandler/DeleteMessage", Route.Of<QueueMessageRequest>((c, r) => new ActiveMQHandler().DeleteMessage(r.queueName, r.id)) },
            { "/DataSourceImpl/GetDataSourceBySubClient", Route.Of<SubClientRequest>((c, r) => DataSourceImpl.GetDataSourceBySubClient(r.subClientId)) },
            { "/DataSourceImpl/GetDataSourceIdForSubClient", Route.Of<SubClientRequest>((c, r) => DataSourceImpl.GetDataSourceIdForSubClient(r.subClientId)) },
            { "/DataSourceImpl/GetDataSourceNameForSubClient", Route.Of<SubClientRequest>((c, r) => DataSourceImpl.GetDataSourceNameForSubClient(r.subClientId)) },
            { "/EmailUtil/SendEmail", Route.Of<ApiMsg.SendEmailTemplateMailRequest>((c, r) => new EmailUtil().SendEmail(c.User.userId, 0, r)) },
            { "/EmailUtil/NotifySyncBlackList", Route.Of<NotifySyncBlackListRequest>((c, r) => new EmailUtil().NotifySyncBlackList(r.clientID, r.subclientId)) },
            { "/AdvanceSearchCriteria/GetFiltersGroupFields", Route.Of<DM2ContentIndexingMsg.GetAdvanceSearchGroupDataReq>((c, r) => new AdvanceSearchCriteria().GetFiltersGroupFields(r)) },
            { "/AdvanceSearchCriteria/GetAdvSearchGroupData", Route.Of<DM2ContentIndexingMsg.GetAdvanceSearchGroupDataReq>((c, r) => new AdvanceSearchCriteria().GetAdvSearchGroupData(r)) },
            { "/AnalyticsEngineImpl/GetCloudNameByCloudId", Route.Of<CloudRequest>((c, r) => AnalyticsEngineImpl.GetCloudNameByCloudId(r.cloudId)) },
            { "/StoreAppHandler/GetQuickAccessTools", Route.Of<StoreAppRequest>((c, r) => Store(c).GetQuickAccessTools(r.showPublic)) },
            { "/StoreAppHandler/GetStoreCategories", Route.Of<StoreAppRequest>((c, r) => Store(c).GetStoreCategories()) },
            { "/StoreAppHandler/GetCVApps", Route.Of<StoreAppRequest>((c, r) => Store(c).GetCVApps(r.appId)) },
            { "/StoreAppHandler/SetCVApp", Route.Of<AppMsg.StoreAppReq>((c, r) => Store(c).SetCVApp(r)) },
            { "/StoreAppHandler/DeleteCVApp", Route.Of<StoreAppRequest>((c, r) => Store(c).DeleteCVApp(r.appId)) },
            { "/JobStatus/getJobStatusList", Route.Of<DM2ContentIndexingDataContract.JobStatusRequest>((c, r) => new JobStatus().getJobStatusList(r)) },
            { "/JobStatus/GetStatusForJobs", Route.Of<JobIdsRequest>((c, r) => new JobStatus().GetStatusForJobs(r.jobIds)) },
            { "/JobStatus/SyncDM2JobStatus", Route.Of<SyncJobStatusRequest>((c, r) => { new JobStatus().SyncDM2JobStatus(r.userGUID); return null; }) },
            { "/JobStatus/SyncDM2JobStatusOfResultSets", Route.Of<SyncJobStatusRequest>((c, r) => { new JobStatus().SyncDM2JobStatus(r.resultSetIds); return null; }) },
            { "/EDiscoveryAudit/Audit", Route.Of<EntityAuditRequest>((c, r) => { new EDiscoveryAudit().Audit(c.User.userId, r.messages, r.entityType, r.entityId, r.operation); return null; }) },
            { "/EDiscoveryAudit/GetAuditInfo", Route.Of<EntityAuditRequest>((c, r) => new EDiscoveryAudit().GetAuditInfo(r.playbackLevel, r.entityType, r.entityId)) },
            { "/ItemAudit/Query", Route.Of<DM2ContentIndexingDataContract.AuditQueryRequest>((c, r) => new ItemAudit().Query(r)) },
            { "/AdminPreference/performAdminPrefOperation", Route.Of<DM2ContentIndexingMsg.GetAdminPrefOperReq>((c, r) => new AdminPreference().performAdminPrefOperation(r)) },
            { "/AdminPreference/getAdminPreference", Route.Of<DM2ContentIndexingMsg.GetAdminPrefFilterReq>((c, r) => new AdminPreference().getAdminPreference(r)) },
            { "/AdminPreference/getCIServers", Route.Of<DM2ContentIndexingMsg.PagingConfig>((c, r) => new AdminPreference().getCIServers(r)) },
            { "/UserPreferences/getUserPreferences", Route.Of<DM2ContentIndexingMsg.GetUserPreferenceReq>((c, r) => new UserPreferences().getUserPreferences(r)) },
            { "/WebAnalytics/addSite", Route.Of<IndexingAndQueryMsg.WARegisterSiteData>((c, r) => new WebAnalytics().addSite(r)) },
            { "/WebAnalytics/updateSite", Route.Of<IndexingAndQueryMsg.WARegisterSiteData>((c, r) => new WebAnalytics().updateSite(r)) },
            { "/WebAnalytics/deleteSite", Route.Of<IndexingAndQueryMsg.WARegisterSiteData>((c, r) => new WebAnalytics().deleteSite(r)) },
            { "/WebAnalytics/getSites", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getSites(r.email, c.User.userId)) },
            { "/WebAnalytics/getDomains", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getDomains(r.siteGUID)) },
            { "/WebAnalytics/addViewOnlyUser", Route.Of<IndexingAndQueryMsg.WARegisterSiteData>((c, r) => new WebAnalytics().addViewOnlyUser(r, c.User.userId)) },
            { "/WebAnalytics/deleteView", Route.Of<IndexingAndQueryMsg.WARegisterSiteData>((c, r) => new WebAnalytics().deleteView(r, c.User.userId)) },
            { "/WebAnalytics/getViewOnlyUser", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getViewOnlyUser(r.siteGUID)) },
            { "/WebAnalytics/getSiteTitle", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getSiteTitle(r.siteGUID, r.email, c.User.userId)) },
            { "/WebAnalytics/getSiteData", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getSiteData(r.siteGUID)) },
            { "/WebAnalytics/getMediaAgents", Route.Of<SitesRequest>((c, r) => new WebAnalytics().getMediaAgents(c.User.userId)) },
            { "/WebAnalytics/configureAnalyticsRole", Route.Of<SitesRequest>((c, r) => new WebAnalytics().configureAnalyticsRole(r.clientID, r.indexPath, r.roleType, c.User.userGuid, c.User.userName, r.memory)) },
            { "/Commands/UpdateOrAddCommand", Route.Of<CommandInsertRequest>((c, r) => new Commands().UpdateOrAddCommand(r.command, User(c), new HandleXMLReqInterface((uint)c.User.userId), r.operation, BaseUri)) },
            { "/Commands/ViewCommands", Route.Of<DM2ContentIndexingMsg.DM2CmdViewReq>((c, r) => new Commands().ViewCommands(r, User(c), new HandleXMLReqInterface((uint)c.User.userId))) },
            { "/Commands/ValidateAction", Route.Of<DM2ContentIndexingMsg.DM2CmdValidateActionReq>((c, r) => new Commands().ValidateAction(r, User(c))) },
            { "/Commands/DeleteCommands", Route.Of<DM2ContentIndexingMsg.DM2CmdDeleteReq>((c, r) => new Commands().DeleteCommands(r, User(c), new HandleXMLReqInterface((uint)c.User.userId))) },
            { "/Commands/GetCommand", Route.Of<CommandRequest>((c, r) => new Commands().GetCommand(r.commandId, User(c), new HandleXMLReqInterface((uint)c.User.userId))) },
            { "/Commands/RunCommand", Route.Of<CommandRequest>((c, r) => new Commands().RunCommand(r.commandId, User(c), new HandleXMLReqInterface((uint)c.User.userId), BaseUri)) },
            { "/Commands/ExecuteCommand", Route.Of<CommandRequest>((c, r) => new Commands().ExecuteCommand(r.commandId, r.jobId, r.loginToken)) },
            { "/Commands/GetCommands", Route.Of<DM2ContentIndexingMsg.DM2CmdRequest>((c, r) => new Commands().GetCommands(r, c.User.userName)) },
            { "/Commands/OnEditCommand", Route.Of<CommandRequest>((c, r) => new Commands().OnEditCommand(r.commandId, User(c), new HandleXMLReqInterface((uint)c.User.userId))) },
            { "/Commands/GetOutlookCommands", Route.Of<CommandRequest>((c, r) => new Commands().GetOutlookCommands(User(c))) },
            { "/CommandClient/RegisterProxy", Route.Of<CommandRequest>((c, r) => { new CommandClient().RegisterProxy(r.proxyURL); return null; }) },
            { "/utils/CreateUser", Route.Of<NewUserRequest>((c, r) => { r.result = utils.CreateUser(r.emailId, 0, r.domainName, r.domainId, r.userGuid, ref r.username, ref r.userId); return r; }) },
            { "/utils/AddUserIntoUserGroup", Route.Of<NewUserRequest>((c, r) => { r.result = utils.AddUserIntoUserGroup(r.userGroupId, r.userId, 0, ref r.errorString) ? 0 : 1; return r; }) },
            { "/utils/createSAMLUser", Route.Of<NewUserRequest>((c, r) => { r.result = utils.createSAMLUser(r.emailId, r.username, 0); return r; }) },
            { "/TokenHelper/GetQsdkTokenForAnyTokenType", Route.Of<NewUserRequest>((c, r) => TokenHelper.GetQsdkTokenForAnyTokenType()) },
            { "/utils/SubmitJob", Route.Of<TMMsgMsg.CreateTaskReq>((c, r) => utils.SubmitJob((uint)c.User.userId, r, "utils:SubmitJob")) },
            { "/UserAndUserGroupDiscovery/getDiscoveryComplianceUsersAndGroupsWrap", Route.Of<DM2ContentIndexingMsg.UserInfo>((c, r) => global::com.pelvevel.biz.com.pelvevel.biz.helper.discovery.UserAndUserGroupDiscovery.getDiscoveryComplianceUsersAndGroupsWrap(r)) },
            { "/utils/StartRestoreToZIP", Route.Of<RestoreToZipRequest>((c, r) => utils.StartRestoreToZIP(r.zipMode, r.downloadID, r.siteMode, r.txtFileLocation, r.cabFileLocation)) },
            { "/XMLAudit/ComplianceSearchAuditXML", Route.Of<DM2ContentIndexingMsg.CVSearchReq>((c, r) => { new XMLAudit().ComplianceSearchAuditXML(r); return null; }) },
            { "/BrowseImpl/doWebService", Route.Of<DM2ContentIndexingDataContract.WebServiceReq>((c, r) => global::com.pelvevel.biz.browse.BrowseFactory.GetInstance(r).doWebService()) },
            { "/BrowseImpl/getBrowseClientsContents", Route.Of<DM2ContentIndexingDataContract.BrowseClientRequest>((c, r) => new global::com.pelvevel.biz.browse.BrowseImpl().getBrowseClientsContents(r)) },
            { "/IndexBasedCI/IndexContent", Route.Of<IndexContentRequest>((c, r) => new global::com.pelvevel.biz.com.pelvevel.biz.CentralIndex.IndexBasedCI(r.roleName).IndexContent(r.request)) },
            { "/IndexBasedCI/IndexContentFromFile", Route.Of<IndexContentRequest>((c, r) => new global::com.pelvevel.biz.com.pelvevel.biz.CentralIndex.IndexBasedCI(r.roleName).IndexContentFromFile(r.request)) },
            { "/DM2Session/UpdateSession", Route.Of<UpdateSessionRequest>((c, r) => DM2Session.UpdateSession(r.key)) },
        };
    }
}
