using System;
using System.Collections.Generic;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search implementation for notification searches: it uses the notification criteria and never
    /// fails the request for want of search servers.
    /// </summary>
    public class SearchImplNotification : SearchImpl
    {
        /// <summary>
        /// The site mode is ignored; every notification search uses the same criteria type.
        /// </summary>
        protected override BaseSearchCriteria GetSearchCriteria(SiteMode mode)
        {
            return new SolrNotificationBaseSearchCriteria();
        }

        /// <summary>
        /// Searches all solr engines and returns results based on the site mode.
        /// </summary>
        public object SearchExObj(CVSearchReq req)
        {
            // Process the request
            object searchResponse = null;

            // Every exception is logged and swallowed, so callers get null rather than an
            // exception on any failure.
            try
            {
                if (req != null)
                {
                    // A false result from legal hold processing ends the search with a null
                    // response and nothing logged here.
                    if (!this.processLegalHoldSearchCriteria(req))
                    {
                        return searchResponse;
                    }

                    // If the request was subjected to pre-processing, begin/complete it here.
                    if (this.prepareForSearch(req))
                    {
                        // Dump the request if verbosity is on
                        if (VERBOSE)
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 5, "Search Request after processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(req));
                        }

                        // Create an initiate search request
                        baseSearchCriteria = GetSearchCriteria(req.mode);

                        // Search everything!
                        GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 2, "Initializing Base Search Criteria..");
                        // init reports problems through SearchResponse.errList instead of
                        // throwing, so the list must be checked before searching.
                        baseSearchCriteria.init(req);
                        if (baseSearchCriteria.SearchResponse.errList == null || baseSearchCriteria.SearchResponse.errList.Count == 0)
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 5, "Initializing Base Search Criteria completed..");
                            // In federation mode searchResponse is never assigned, so this method
                            // returns null even on success.
                            if (DM2WebLib.dmConf.isFederation())
                            {
                                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 2, "Initiating Federated Search...");
                                baseSearchCriteria.InitiateFederatedSearch();
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 2, "Initiating Search...");
                                searchResponse = baseSearchCriteria.InitiateSearchEx(SearchType.ALL_CONTENT_SEARCH);
                            }

                            GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 5, "Search Initiation completed...");
                        }
                        else
                        {
                            GlobalInitializer.getLogger().DebugLvl("SearchImpl:SearchExObj", 2, "BaseCriteria returned with error..");
                        }
                    }
                    else
                    {
                        GlobalInitializer.getLogger().Error("SearchImpl:SearchExObj", "Search preparation failed.");
                    }
                }
                else
                {
                    GlobalInitializer.getLogger().Error("SearchImpl:SearchExObj", "Search request supplied is NULL.");
                }
            }
            catch (SolrServerInitializationFailedException srvie)
            {
                // This exception bubbles up from the search criteria stage. We don't need to do anything
                // other than tell the client about it.
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", srvie);
            }
            catch (NoAssociatedClientsException nace)
            {
                // This exception bubbles up from CI Server selection routines. No need to do anything beyond
                // telling the client about it.
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", nace);
            }
            catch (SearchServerTimeoutException sste)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", sste);
            }
            catch (SearchServerException sse)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", sse);
            }
            catch (NotSupportedException nse)
            {
                // This exception bubbles up from BaseCriteria.. no need to do anything beyond
                // telling the client about it.
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", nse);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SearchImpl:SearchExObj", e);
            }

            // Null when the request is null, preparation fails, criteria report errors, federation
            // is on, or any exception is caught.
            return searchResponse;
        }

        /// <summary>
        /// Ensures that the supplied search request has at least one valid CIServer identified to hit.
        /// Will attempt to assign a search server of its own accord if there are none supplied, or if the collection
        /// is empty. Will error out if no engines are accesible
        /// 
        /// This override for notification searches tolerates lack of search servers.. a CISERVER element will still be generated
        /// even if there is no engine associated wtih the client.
        /// </summary>
        /// <param name="req">The request to insert or update CI Server information with</param>
        /// <returns>True if the search criteria has at least one CI Server listed, false if otherwise. </returns>
        protected override bool ensureCIServer(CVSearchReq req, List<int> clientList = null)
        {
            // A null list is replaced with an empty one so later code can enumerate it without
            // null checks.
            if (req.listOfCIServer == null)
            {
                // This would happen if the webserver has failed, and we gracefully failover to other search servers, without DM2 ever knowing
                // where the client is. The search request will not have any CIServers coming in in this case, so we need to determine where
                // all the clients involved may be.
                req.listOfCIServer = new List<CIServer>();
            }

            // Always true, even with an empty server list, so notification searches go ahead
            // without any engine.
            return true;
        }
   }
}
