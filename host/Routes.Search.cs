/*
 * Maps search, browse, index-server, download-center and software-store search paths to handlers,
 * most of which make a new SearchImpl or related search object for each call and forward the
 * request's fields. Methods that return a Stream go through Text, which reads the whole stream as
 * a string and closes it, so these answers are text rather than the bytes that the restore routes
 * produce. Several paths share one request type; for example, SearchBrowseRequest serves all five
 * browse calls, and each handler reads only the fields its method takes. A few routes call static
 * members instead, casting the request's siteMode to SiteMode where the method needs one.
 */
using System.Collections.Generic;
using System.IO;
using AppMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.host
{
    public static partial class Routes
    {
        /// <summary>
        /// Reads from the stream's current position to its end with StreamReader's default UTF-8
        /// decoding, which detects a byte-order mark. A null stream raises ArgumentNullException
        /// from the StreamReader constructor rather than producing a null answer.
        /// </summary>
        private static string Text(Stream stream)
        {
            // Disposing the reader also closes the stream beneath it, so the handler's stream is
            // released once the read is done.
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A path name need not match the method it calls: SearchSubclients, SearchMailbox and
        /// GetCIResults all call overloads of SearchImpl.Search, chosen by argument types. A
        /// missing delegateName becomes an empty string before BrowseFolderData or GetFolders runs.
        /// GetEligbleJobIds parses the json field with Newtonsoft into a Dictionary&lt;long,
        /// long&gt;, so {"12": 34} maps key 12 to 34, a literal null gives a null dictionary, and
        /// text that is not such an object throws before the method is called.
        /// GetIndexServersForSearch always receives false as its second argument.
        /// </summary>
        private static Dictionary<string, Route> Search() => new Dictionary<string, Route>
        {
            { "/SearchImpl/Search", Route.Of<CVSearchReq>((c, r) => new SearchImpl().Search(r)) },
            { "/SearchImpl/SearchEx", Route.Of<SearchExportRequest>((c, r) => new SearchImpl().SearchEx(r.searchReq, r.type)) },
            { "/SearchImpl/SearchExObj", Route.Of<SearchExportRequest>((c, r) => new SearchImpl().SearchExObj(r.searchReq, r.type)) },
            { "/SearchImpl/GetNextSearchResults", Route.Of<SearchResultsIdRequest>((c, r) => new SearchImpl().GetNextSearchResults(r.id)) },
            { "/SearchImpl/EndReadSearchResults", Route.Of<SearchResultsIdRequest>((c, r) => new SearchImpl().EndReadSearchResults(r.id)) },
            { "/SearchImpl/ExportSearchResults", Route.Of<SearchExportRequest>((c, r) => Text(new SearchImpl().ExportSearchResults(r.searchReq, r.outType))) },
            { "/SearchImpl/ExportRawSearchResults", Route.Of<CVSearchReq>((c, r) => Text(new SearchImpl().ExportRawSearchResults(r))) },
            { "/SearchImpl/CompareResults", Route.Of<SearchExportRequest>((c, r) => Text(new SearchImpl().CompareResults(r.compareReq, r.outType))) },
            { "/SearchImpl/SearchSuggestions", Route.Of<SearchSuggestionsRequest>((c, r) => new SearchImpl().SearchSuggestions(r.fieldName, r.prefix, r.request)) },
            { "/SearchImpl/GetStatistics", Route.Of<CVSearchReq>((c, r) => new SearchImpl().GetStatistics(r)) },
            { "/SearchImpl/BrowseClients", Route.Of<SearchBrowseRequest>((c, r) => new SearchImpl().BrowseClients(r.type, r.userName, r.siteMode)) },
            { "/SearchImpl/BrowseFolderData", Route.Of<SearchBrowseRequest>((c, r) => new SearchImpl().BrowseFolderData(r.subClient, r.type, r.rootFolder, r.userName, r.siteMode, r.languages, r.delegateName ?? "")) },
            { "/SearchImpl/BrowseFolders", Route.Of<SearchBrowseRequest>((c, r) => new SearchImpl().BrowseFolders(r.subClient, r.type, r.rootFolder, r.userName, r.siteMode, r.languages)) },
            { "/SearchImpl/GetFolders", Route.Of<SearchBrowseRequest>((c, r) => new SearchImpl().GetFolders(r.userName, r.siteMode, r.rootFolder, r.delegateName ?? "")) },
            { "/SearchImpl/GetDataForFolder", Route.Of<SearchBrowseRequest>((c, r) => new SearchImpl().GetDataForFolder(r.userName, r.siteMode, r.rootFolder, r.start, r.rows)) },
            { "/SearchImpl/SearchSubclients", Route.Of<SearchItemsRequest>((c, r) => new SearchImpl().Search(r.subclientIds, r.group, r.fields, r.start, r.count)) },
            { "/SearchImpl/SearchMailByServerType", Route.Of<SearchItemsRequest>((c, r) => new SearchImpl().SearchMailByServerType(r.subclientIds, r.userGuid, r.group, r.fields, r.start, r.count)) },
            { "/SearchImpl/SearchMailbox", Route.Of<SearchItemsRequest>((c, r) => new SearchImpl().Search(r.userGuid, r.group, r.fields, r.start, r.count)) },
            { "/SearchImpl/FetchLatestBackupMetadata", Route.Of<SearchItemsRequest>((c, r) => new SearchImpl().FetchLatestBackupMetadata(r.appId, r.turboGuids, r.fields, r.cloudId, r.rowCount)) },
            { "/SearchImpl/GetCIResults", Route.Of<GetCIResultReq>((c, r) => new SearchImpl().Search(r)) },
            { "/SearchImpl/GetCIState", Route.Of<SearchSecurityRequest>((c, r) => SearchImpl.GetCIState(r.resultType, (SiteMode)r.siteMode)) },
            { "/SearchImpl/GetEligbleJobIds", Route.Of<SearchSecurityRequest>((c, r) => new SearchImpl().GetEligbleJobIds(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<long, long>>(r.json), r.cloudId, r.commcellId)) },
            { "/SearchWrapper/GetDocumentCount", Route.Of<GetDocCountReq>((c, r) => new SearchWrapper().GetDocumentCount(r)) },
            { "/SearchWrapper/GetCIResults", Route.Of<GetCIResultReq>((c, r) => new SearchWrapper().GetCIResults(r)) },
            { "/SearchImpl/GetSecuredSearchQuery", Route.Of<SearchSecurityRequest>((c, r) => new SearchImpl().GetSecuredSearchQuery(r.siteMode, r.userName, r.appType, r.subClientId)) },
            { "/SearchImpl/GetSubClientListForUser", Route.Of<SearchSecurityRequest>((c, r) => new SearchImpl().GetSubClientListForUser(r.siteMode, r.userName)) },
            { "/SearchImpl/GetCIServer", Route.Of<SearchSecurityRequest>((c, r) => SearchImpl.GetCIServer(r.subClientId, r.cloudId)) },
            { "/SearchImpl/GetSearchIndexServerList", Route.Of<SearchSecurityRequest>((c, r) => new SearchImpl().GetSearchIndexServerList(r.searchReq, r.cloudId)) },
            { "/IndexServerImpl/IsIndexServer", Route.Of<SearchSecurityRequest>((c, r) => IndexServerImpl.IsIndexServer(r.cloudId)) },
            { "/IndexServerImpl/GetRolesApplicableForSearch", Route.Of<SearchSecurityRequest>((c, r) => IndexServerImpl.GetRolesApplicableForSearch((SiteMode)r.siteMode)) },
            { "/IndexServerImpl/GetIndexServersForSearch", Route.Of<SearchSecurityRequest>((c, r) => IndexServerImpl.GetIndexServersForSearch((SiteMode)r.siteMode, false)) },
            { "/ExchangeIndexServerImpl/GetExchangeServers", Route.Of<SearchSecurityRequest>((c, r) => ExchangeIndexServerImpl.GetExchangeServers()) },
            { "/ExchangeIndexServerImpl/IsExchangeIndexServer", Route.Of<SearchSecurityRequest>((c, r) => ExchangeIndexServerImpl.IsExchangeIndexServer(r.cloudId)) },
            { "/SearchImplDownloadCenter/Search", Route.Of<CVSearchReq>((c, r) => new SearchImplDownloadCenter().Search(r)) },
            { "/SearchImplDownloadCenter/GetPackageByID", Route.Of<SearchItemsRequest>((c, r) => new SearchImplDownloadCenter().GetPackageByID(r.appId, c.User.userGuid)) },
            { "/SearchImplSoftwareStore/SearchCategory", Route.Of<CVSearchReq>((c, r) => new SearchImplSoftwareStore().SearchCategory(r)) },
            { "/SearchImplSoftwareStore/SoftwareStoreMultiLevelSearch", Route.Of<CVSearchReq>((c, r) => new SearchImplSoftwareStore().SoftwareStoreMultiLevelSearch(r)) },
            { "/SearchImplSoftwareStore/GetStoreRevisions", Route.Of<StoreItemReq>((c, r) => new SearchImplSoftwareStore().GetStoreRevisions(r)) },
            { "/SearchImplNotification/SearchExObj", Route.Of<CVSearchReq>((c, r) => new SearchImplNotification().SearchExObj(r)) },
            { "/SearchImplMathAnalytics/Search", Route.Of<CVSearchReq>((c, r) => new SearchImplMathAnalytics().Search(r)) },
        };
    }
}
