using System.Collections.Generic;
using AppMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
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
        };
    }
}
