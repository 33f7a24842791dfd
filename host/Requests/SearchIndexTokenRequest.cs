using System.Linq;
using AppMsg;
using DM2ContentIndexingMsg;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    /// <summary>The argument of SearchImpl.GetIndexOperationStatus: the token of an index operation; of IndexOperationDeleteImpl.PerformIndexOperation: the operation and the token it runs under.</summary>
    public class SearchIndexTokenRequest
    {
        public string token;
        public CVIndexOperationReq operation;

        /// <summary>Runs the operation as the web-service layer does, its outcome kept under the token for GetIndexOperationStatus.</summary>
        public CVIndexOperationResp Run()
        {
            CVIndexOperationResp resp = new IndexOperationDeleteImpl().PerformIndexOperation(operation);
            Error error = resp?.errList?.FirstOrDefault();
            CacheImpl.Add(token, new GenericAsyncResp { status = error == null ? ProcessingStatus.ProcessDone : ProcessingStatus.ProcessFailed, errorCode = error?.errorCode ?? 0, errorMessage = error?.errLogMessage });
            return resp;
        }
    }
}
