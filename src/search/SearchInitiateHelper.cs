using System;
using System.Collections.Generic;
using System.Text;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.dataService;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Runs a warm-up search so later searches for the same user and site can use the caches it
    /// fills.
    /// </summary>
    class SearchInitiateHelper
    {
        /// <summary>
        /// Executes a quick test search to validate all possible web server - search server
        /// combinations available at the time of invocation
        /// </summary>
        /// <param name="userGuid">User for whom to invoke search</param>
        /// <param name="mode">Mode in which to initiate a search</param>
        internal void invokeSearch(string userGuid, SiteMode mode)
        {
            // Failures are logged and not rethrown, so a failed warm-up never stops the caller.
            try
            {
                GlobalInitializer.getLogger().DebugLvl(
                    "SearchInitiateHelper::invokeSearch()", 3,
                    "Request received.");

                // Get a collection of all available query servers
                var oServers = CIServerImpl.getDefaultCIServers(userGuid, mode);

                // Launch a search
                GlobalInitializer.getLogger().DebugLvl(
                    "SearchInitiateHelper::invokeSearch()", 3,
                    "Invoking test search on default search engine...");

                // The search runs on a new helper instance; this one keeps no state, so either
                // works.
                new SearchInitiateHelper().search(userGuid, oServers, mode);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().error(
                    "Attempt to invoke search on available search engines failed for user: [{0}], site: [{1}]", userGuid, mode.ToString());
                GlobalInitializer.getLogger().logException("SearchInitiateHelper::invokeSearch()", ex);
            }
        }

        /// <summary>
        /// Executes a search request based on the inputs for the server, user and site, and caches the result for faster search performance
        /// </summary>
        private void search(string userGuid, List<CIServer> oServers, SiteMode mode)
        {
            try
            {
                GlobalInitializer.getLogger().DebugLvl(
                    "SearchInitiateHelper::search()", 3,
                    "Creating test request now.");

                // Create a request
                CVSearchReq oRequest = new CVSearchReq();

                // Set requestor's site mode into the request - all search servers will have the same site mode
                oRequest.mode = mode;

                // Request processing parameters
                oRequest.searchProcessingInfo = new SearchProcessingInfo();
                oRequest.searchProcessingInfo.queryParams = new List<SearchParameters>();
                setSearchOptions(oRequest.searchProcessingInfo.queryParams);

                // List of search servers
                oRequest.listOfCIServer = new List<CIServer>();
                // The empty list made above is replaced at once; the servers passed in are used as
                // given, null included.
                oRequest.listOfCIServer = oServers;

                // User info - we are taking the easy path and assuming that the current user
                // is requesting this search.
                oRequest.userInformation = new UserInfo();
                oRequest.userInformation.userGuid = userGuid;

                // We still need an empty advanced search group - passing null crashes the server-side code
                // cranky as that is.
                oRequest.advSearchGrp = new CvAdvancedSearchGroup();
                // An empty keyword and search group are required because a null advanced search
                // group crashes the server-side code.
                oRequest.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();

                // Search!
                SearchImpl oImpl = new SearchImpl();
                // The response only feeds the logged count; the caches it fills are what matter.
                CVSearchResp oResponse = oImpl.Search(oRequest);

                // This should eventually have caches populated from each search server. We can now begin a more
                // quick search using this user information
                int itemCount = oResponse != null && oResponse.searchResult != null && oResponse.searchResult.resultItem != null ?
                                oResponse.searchResult.resultItem.Count : 0;

                logMarker(4);
                GlobalInitializer.getLogger().DebugLvl(
                    "SearchInitiateHelper::search()", 4, 
                    "Done invoking search for user: [{0}] and results count: [{1}]", userGuid, itemCount.ToString());
                logMarker(4);
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().error(
                    "Attempt to invoke search failed for user: [{0}]", userGuid);
                GlobalInitializer.getLogger().logException("SearchInitiateHelper::search()", ex);
            }
        }

        private void logMarker(int olevel)
        {
            GlobalInitializer.getLogger().DebugLvl("###########################",
                olevel,
                "============================================================================================");
        }

        /// <summary>
        /// Builds a one-line description of a server for logs, or "unknown" for null.
        /// </summary>
        public static string GetStringForCIServer(CIServer oServer)
        {
            string szRet;

            if (oServer != null)
            {
                StringBuilder oSzRe = new StringBuilder();

                oSzRe.Append(string.Format("Clould:[{0}]", oServer.cloudID));
                oSzRe.Append(string.Format("Engine:[{0}]", oServer.engineName));
                oSzRe.Append(string.Format("Host:[{0}]", oServer.hostName));
                oSzRe.Append(string.Format("URL:[{0}]", oServer.cIServerURL));
                oSzRe.Append(string.Format("Type:[{0}]", oServer.type.ToString()));

                // Make the string
                szRet = oSzRe.ToString();
            }
            else
            {
                szRet = "unknown";
            }

            return szRet;
        }

        /// <summary>
        /// Fills up a set of parameters required to make a successful search request
        /// </summary>
        private void setSearchOptions(List<SearchParameters> parameters)
        {
            // Start record index
            addParam(parameters, SearchParamName.FROM_RECORD.ToString(), "0", ValueDataType.VAL_INT);

            // Max count
            addParam(parameters, SearchParamName.RESULT_RECORD_COUNT.ToString(), "0", ValueDataType.VAL_INT);

            // Sort order
            addParam(parameters, SearchParamName.SORT_COLUMN_ORDER.ToString(), "DESCENDING", ValueDataType.VAL_STRING);

            // Sort column
            addParam(parameters, SearchParamName.SORT_COLUMN.ToString(), "rank", ValueDataType.VAL_STRING);
        }

        /// <summary>
        /// Adds the specified param into the search request with the target value, using inital crazy generation routines
        /// </summary>
        private void addParam(List<SearchParameters> parameters, string name, string value, ValueDataType valtyp)
        {
            SearchParameters oParam = new SearchParameters();
            oParam.param = name;
            oParam.value = value;
            oParam.valtype = new DM2ContentIndexingMsg.ValueType();
            oParam.valtype.valTyp = valtyp;

            // Add to param list
            parameters.Add(oParam);
        }
    }
}
