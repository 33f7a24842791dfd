/*
 * Builds the route table entries for containers, tags, legal holds, schedules, previews, exports,
 * review sets and user comments. Each entry pairs a URL path with a Route whose lambda receives
 * the web request context and the request message, already cast to the type named in Route.Of.
 * Apart from the static browse call, each route creates a new business object for every request,
 * so no state passes between requests through these instances. Most lambdas hand over the message
 * whole or unpack a few of its fields. The scheduling call instead fills result and taskId on the
 * message and returns the message itself.
 */
using System.Collections.Generic;
using com.pelvevel.biz.container;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.downloadCenter;
using com.pelvevel.biz.export;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.helper.tag;
using com.pelvevel.biz.legalhold;
using com.pelvevel.biz.query;
using com.pelvevel.biz.reviewSet;
using com.pelvevel.biz.tags;
using com.pelvevel.biz.userComment;
using DM2ContentIndexingDataContract;
using DM2WebLib;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// Copies the id, name and GUID of the context's user into the user entity that
        /// Scheduler.ScheduleWorkflow takes. The schedule therefore gets the identity of the user
        /// on the web request, not anything carried in the message.
        /// </summary>
        private static CvEntitiesMsg.UserEntity ContainersUser(CV.WebServer.Services.WebRequestContext context)
        {
            return new CvEntitiesMsg.UserEntity { userId = context.User.userId, userName = context.User.userName, userGUID = context.User.userGuid };
        }

        /// <summary>
        /// Returns a new dictionary on each call. The collection initializer adds keys one by one,
        /// so a repeated path would throw ArgumentException while the table is built. Keys compare
        /// with the default case-sensitive string comparer, so a request path must match the casing
        /// shown. The LegalHold routes share one message type, and each reads only its own field:
        /// name, LHId or backupSetID. ScheduleWorkflow passes r.taskId by ref, so the id the
        /// scheduler writes lands on the returned message next to r.result.
        /// </summary>
        private static Dictionary<string, Route> Containers() => new Dictionary<string, Route>
        {
            { "/ContainerManagement/performContainerOperation", Route.Of<ContainerOperationReq>((c, r) => new ContainerManagement().performContainerOperation(r)) },
            { "/ContainerManagement/getContainers", Route.Of<GetContainersReq>((c, r) => new ContainerManagement().getContainers(r)) },
            { "/ContainerManagement/deleteContainers", Route.Of<ContainerDeleteRequest>((c, r) => new ContainerManagement().deleteContainers(r)) },
            { "/ContainerManagement/getSharedObjectsOnEntity", Route.Of<GetUserAndGroupListForSharingReq>((c, r) => new ContainerManagement().getSharedObjectsOnEntity(r)) },
            { "/ContainerManagement/setSharedObjectsOnEntity", Route.Of<UpdateShareCapabilitiesOperationReq>((c, r) => new ContainerManagement().setSharedObjectsOnEntity(r)) },
            { "/ContainerManagement/CheckContainerAccess", Route.Of<DM2ContentIndexingMsg.GetContainerAccessReq>((c, r) => new ContainerManagement().CheckContainerAccess(r)) },
            { "/ContainerManagement/PerformContainerItemOperation", Route.Of<ContainersItemOperationRequest>((c, r) => new ContainerManagement().PerformContainerItemOperation(r.req, r.evntOperation, r.addToIndex)) },
            { "/ContainerManagement/GetItems", Route.Of<GetContainerItemReq>((c, r) => new ContainerManagement().GetItems(r)) },
            { "/QueryImpl/canSaveQuery", Route.Of<SearchQuery>((c, r) => new QueryImpl().canSaveQuery(r)) },
            { "/TagsImpl/GetAllTags", Route.Of<GetContainersReq>((c, r) => new TagsImpl().GetAllTags(r)) },
            { "/TagsImpl/SaveTags", Route.Of<SaveTagReq>((c, r) => new TagsImpl().SaveTags(r)) },
            { "/TagHelper/GetTags", Route.Of<DM2ContentIndexingMsg.GetTagsReq>((c, r) => new TagHelper().GetTags(r)) },
            { "/LegalHoldImpl/GetLegalHoldStoragePolicy", Route.Of<LHStoragePolicyReq>((c, r) => new LegalHoldImpl().GetLegalHoldStoragePolicy(r)) },
            { "/LegalHoldImpl/isLegalHoldNameExist", Route.Of<ContainersLegalHoldRequest>((c, r) => new LegalHoldImpl().isLegalHoldNameExist(r.name)) },
            { "/LegalHoldImpl/PopulateLegalHoldSummary", Route.Of<ContainersLegalHoldRequest>((c, r) => new LegalHoldImpl().PopulateLegalHoldSummary(r.LHId)) },
            { "/LegalHoldImpl/PopulateLegalHoldDetail", Route.Of<ContainersLegalHoldRequest>((c, r) => new LegalHoldImpl().PopulateLegalHoldDetail(r.backupSetID)) },
            { "/Scheduler/ScheduleWorkflow", Route.Of<ContainersScheduleRequest>((c, r) => { r.result = new Scheduler().ScheduleWorkflow(r.workflowName, r.subtaskName, r.schOptions, r.workflowInput, ContainersUser(c), new HandleXMLReqInterface((uint)c.User.userId), ref r.taskId); return r; }) },
            { "/Scheduler/DeleteSchedules", Route.Of<ContainersScheduleRequest>((c, r) => new Scheduler().DeleteSchedules(r.taskIds, new HandleXMLReqInterface((uint)c.User.userId))) },
            { "/PreviewProcessor/processPreview", Route.Of<ContainersPreviewRequest>((c, r) => new PreviewProcessor(r.previewPath, r.fileToRead).processPreview(r.previewInputs)) },
            { "/BrowseManager/browseAkamaiLocation", Route.Of<ContainersBrowseRequest>((c, r) => BrowseManager.browseAkamaiLocation(r.browsePath, r.serverId)) },
            { "/SaveReviewSetXml/exportReviewSet", Route.Of<CVXmlManagedMsg.IR.ReviewSetDetailsReq>((c, r) => new SaveReviewSetXml().exportReviewSet(r)) },
            { "/ExportHandler/exportToEdrmXML", Route.Of<ContainersEdrmRequest>((c, r) => new ExportHandler().exportToEdrmXML(r.generationReq, r.zipmode, r.customPageSize)) },
            { "/ReviewSet/analyseReviewSetData", Route.Of<DM2ContentIndexingMsg.AnalyzeDataReq>((c, r) => new ReviewSet().analyseReviewSetData(r, c.User.userGuid)) },
            { "/UserComment/saveUserComment", Route.Of<UserCommentReq>((c, r) => new UserComment().saveUserComment(r)) },
            { "/UserComment/getUserComments", Route.Of<GetAnnotationReq>((c, r) => new UserComment().getUserComments(r)) },
        };
    }
}
