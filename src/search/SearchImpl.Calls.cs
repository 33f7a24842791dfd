using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        /// <summary>The request-handler role of the classic search engines: the edge role.</summary>
        private static class InfoRetrieval
        {
            public const string SearchEngineRequestHandlerV1 = Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole;
        }

        public static List<CIServer> GetCIServer(int subclientid) => GetCIServer(subclientid, 0);

        /// <summary>The servers of the subclient an import writes to; the import names no site mode or data source (0).</summary>
        public static List<CIServer> GetCIServer<T>(T appIdParam, int mode, CIServers pServers, int? dataSourceId) => GetCIServer(Convert.ToInt32(appIdParam), 0, pServers);

        protected FieldValue CreateSearchCriteria(FilterType filterType, string fieldName, List<string> values, ref CVSearchReq req) => CreateSearchCriteria(filterType, fieldName, values, ref req, IRBooleanOperator.AND, IRBooleanOperator.OR);

        public CVSimpleSearchResp SearchEx(CVSearchReq req) => SearchEx(req, SearchType.UiSearch);

        protected CVSearchReq CreateSearchRequest(string userName, int siteMode) => CreateSearchRequest(userName, siteMode, null);

        protected bool ValidateAndExpandUserInfo(UserInfo userInfo) => ExpandUserInfo(userInfo);
    }
}
