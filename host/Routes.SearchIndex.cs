/*
 * Maps index-write, retention, collect, async-task, preview and review-set paths to handlers; most
 * of them make a new SearchImpl and pass the whole request to the method of the same name. The
 * preview routes and the review-set delete take the user name or GUID from the signed-in user, not
 * from the request body. Index-operation status is read with the token carried by
 * SearchIndexTokenRequest, while the PerformIndexOperation path runs that request's own Run
 * method. Begin, Poll and End for async tasks are separate paths, and each runs on a fresh
 * SearchImpl, so these handlers carry nothing over from one call to the next.
 */
using System.Collections.Generic;
using AppMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// GetContentPreview and processOnlinePreviewRequest build their input with r.Preview from
        /// the caller's user name. The online-preview route writes the preview, errorCode and
        /// errorString into the request and returns it, so a caller reads all three from one
        /// answer. ObtainSensitiveEntities takes the user id from the context and the datasource
        /// and document ids from the request. The ReviewSetIndexStore/Commit route answers true
        /// only when Commit returns without throwing, and an exception from Commit leaves the
        /// handler before true is reached.
        /// </summary>
        private static Dictionary<string, Route> SearchIndex() => new Dictionary<string, Route>
        {
            { "/SearchImpl/InsertNewItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().InsertNewItems(r)) },
            { "/SearchImpl/InsertExtents", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().InsertExtents(r)) },
            { "/SearchImpl/SubmitTransaction", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().SubmitTransaction(r)) },
            { "/SearchImpl/UpdateItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().UpdateItems(r)) },
            { "/SearchImpl/UpdatePath", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().UpdatePath(r)) },
            { "/SearchImpl/DeleteItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().DeleteItems(r)) },
            { "/SearchImpl/EraseItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().EraseItems(r)) },
            { "/SearchImpl/RestoreDeletedItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().RestoreDeletedItems(r)) },
            { "/SearchImpl/DeleteProperties", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().DeleteProperties(r)) },
            { "/SearchImpl/PruneDeletedItems", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().PruneDeletedItems(r)) },
            { "/SearchImpl/EraseByQuery", Route.Of<DM2ContentIndexingMsg.CVSearchReq>((c, r) => new SearchImpl().EraseByQuery(r)) },
            { "/SearchImpl/UpdateMetadata", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().UpdateMetadata(r)) },
            { "/SearchImpl/ProcessCollect", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().ProcessCollect(r)) },
            { "/SearchImpl/PollCollectStatus", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().PollCollectStatus(r)) },
            { "/SearchImpl/DeleteCollectResponse", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().DeleteCollectResponse(r)) },
            { "/SearchImpl/ProcessRetentionRules", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().ProcessRetentionRules(r)) },
            { "/SearchImpl/ProcessExchangeIdxRetentionRules", Route.Of<CVExchangeIndexItemReq>((c, r) => new SearchImpl().ProcessExchangeIdxRetentionRules(r)) },
            { "/SearchImpl/ProcessIdxRetentionRules", Route.Of<IdxRetentionReq>((c, r) => new SearchImpl().ProcessIdxRetentionRules(r)) },
            { "/SearchImpl/ProcessCIPreviewRetention", Route.Of<CVCentralIndexItemReq>((c, r) => new SearchImpl().ProcessCIPreviewRetention(r)) },
            { "/SearchImpl/DropSubclientItemsFromIndex", Route.Of<DM2ContentIndexingMsg.SubClientIdxServerInfo>((c, r) => new SearchImpl().DropSubclientItemsFromIndex(r)) },
            { "/SearchImpl/ProcessExchangeIdxReparation", Route.Of<ExchangeIdxReparationReq>((c, r) => new SearchImpl().ProcessExchangeIdxReparation(r)) },
            { "/SearchImpl/processExchangeIdxStatsReq", Route.Of<IndexingMsg.ExchangeIdxStatsReq>((c, r) => new SearchImpl().processExchangeIdxStatsReq(r)) },
            { "/SearchImpl/populateIdxStatsReq", Route.Of<IndexingMsg.PopulateIdxStatsReq>((c, r) => new SearchImpl().populateIdxStatsReq(r)) },
            { "/SearchImpl/StartSpaceReclamation", Route.Of<IndexingMsg.StartSpaceReclamationReq>((c, r) => new SearchImpl().StartSpaceReclamation(r)) },
            { "/IndexOperationDeleteImpl/PerformIndexOperation", Route.Of<SearchIndexTokenRequest>((c, r) => r.Run()) },
            { "/SearchImpl/GetIndexOperationStatus", Route.Of<SearchIndexTokenRequest>((c, r) => new SearchImpl().GetIndexOperationStatus(r.token)) },
            { "/SearchImpl/PerformImportIndexOperation", Route.Of<DM2ContentIndexingMsg.CVImportIndexReq>((c, r) => new SearchImpl().PerformImportIndexOperation(r)) },
            { "/SearchImpl/BeginAsyncTask", Route.Of<DM2ContentIndexingMsg.AsyncTaskReq>((c, r) => new SearchImpl().BeginAsyncTask(r)) },
            { "/SearchImpl/PollAsyncTaskStatus", Route.Of<DM2ContentIndexingMsg.AsyncTaskReq>((c, r) => new SearchImpl().PollAsyncTaskStatus(r)) },
            { "/SearchImpl/EndAsyncTask", Route.Of<DM2ContentIndexingMsg.AsyncTaskReq>((c, r) => new SearchImpl().EndAsyncTask(r)) },
            { "/SearchImpl/DoSearchAndUpdate", Route.Of<DM2ContentIndexingMsg.SearchAndUpdateReq>((c, r) => new SearchImpl().DoSearchAndUpdate(r)) },
            { "/ViewSourceWrapper/GetDocPreview", Route.Of<SearchIndexPreviewRequest>((c, r) => new ViewSourceWrapper().GetDocPreview(c.User.userName, r.mode, r.docid, r.cloudId, r.keyword, r.returnType)) },
            { "/ViewSourceWrapper/GetThumbnail", Route.Of<SearchIndexPreviewRequest>((c, r) => new ViewSourceWrapper().GetThumbnail(c.User.userName, r.mode, r.docid, r.cloudId, r.afid, r.keyword, r.returnType)) },
            { "/ViewSourceWrapper/GetContentPreview", Route.Of<SearchIndexPreviewRequest>((c, r) => new ViewSourceWrapper().GetContentPreview(r.Preview(c.User.userName))) },
            { "/OnlinePreviewRequestProcessor/processOnlinePreviewRequest", Route.Of<SearchIndexPreviewRequest>((c, r) => { r.preview = new OnlinePreviewRequestProcessor().processOnlinePreviewRequest(r.Preview(c.User.userName), r.isMasked, c.User.userId, out r.errorCode, out r.errorString); return r; }) },
            { "/OnlinePreviewRequestProcessor/ObtainSensitiveEntities", Route.Of<SearchIndexSensitiveEntitiesRequest>((c, r) => new OnlinePreviewRequestProcessor().ObtainSensitiveEntities(r.datasourceId, r.documentId, c.User.userId, r.redactionEntities)) },
            { "/ReviewSetSearchImpl/Search", Route.Of<DM2ContentIndexingMsg.CVSearchReq>((c, r) => new ReviewSetSearchImpl().Search(r)) },
            { "/ReviewSetSearchImpl/FetchItemsForRestore", Route.Of<DM2ContentIndexingMsg.CVSearchReq>((c, r) => new ReviewSetSearchImpl().FetchItemsForRestore(r)) },
            { "/ReviewSetIndexStore/DeleteItems", Route.Of<SearchIndexContainerRequest>((c, r) => new ReviewSetIndexStore().DeleteItems(c.User.userGuid, r.container)) },
            { "/ReviewSetIndexStore/Commit", Route.Of<SearchIndexContainerRequest>((c, r) => { new ReviewSetIndexStore().Commit(r.container); return true; }) },
        };
    }
}
