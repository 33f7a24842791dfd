using DM2WebLib;
using DM2WebLib.Utils;
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.dataService;
using Pelvevel.Utils;
using DM2WebDB;
using DM2ContentIndexingMsg;
using CvEntitiesMsg;
using DM2WebLib.DM2Cache;
using com.pelvevel.biz.common;
using com.pelvevel.biz.export;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats;
using com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention;

namespace com.pelvevel.biz.search
{
    using Constants = Pelvevel.InfoRetrieval.Constants;
    public partial class SearchImpl
    {
		/// <summary>
		/// Builds Solr search criteria for a request, using ensureSearchServer as the
		/// server-selection step that prepareForSearch runs. Every failure is rethrown as a
		/// CustomException. Known search-engine exceptions get their own error codes, and anything
		/// else becomes code 3001 with the original message.
		/// </summary>
		public SolrBaseSearchCriteria GetImportIndexSourceSearchCriteria(CVSearchReq searchReq)
        {
            SolrBaseSearchCriteria iaSearchCriteria = null;
            try
            {
                // A null request is rejected before any preparation, so prepareForSearch is never
                // called with null.
                if(searchReq == null)
                {
                    throw new CustomException(WebServiceErrorCode.CV_OBJ_INV , "Search request is invalid");
                }
                // ensureSearchServer is passed as a delegate. Any CustomException it throws, such
                // as the one for no galaxy filter, passes through the CustomException clause below
                // unchanged.
                if(!prepareForSearch(searchReq , ensureSearchServer) )
                {
                    throw new CustomException(WebServiceErrorCode.CV_OBJ_NULL_OR_EMPTY , "Failed to prepare the search request");
                }

                if(VERBOSE)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SearchImpl:GetImportIndexSourceSearchCriteria", 5, "Search Request after processing : [{0}]", global::com.pelvevel.biz.common.utils.EncodeWrapper(searchReq));
                }
                // The cast throws InvalidCastException if the criteria for this mode is not a
                // SolrBaseSearchCriteria. That lands in the System.Exception clause and becomes
                // code 3001.
                iaSearchCriteria = (SolrBaseSearchCriteria)GetSearchCriteria(searchReq.mode);
                iaSearchCriteria.init(searchReq);   
            }   
            catch(SolrServerInitializationFailedException e1)
            { throw new CustomException(WebServiceErrorCode.IA_SOLR_SERVER_INIT_FAILED, e1.Message); }
            catch(NoAssociatedClientsException le1)
            { throw new CustomException(WebServiceErrorCode.IA_NO_CLIENTS_ASSOC, "No associated clients"); }
            catch(NoResultsException e2)
            { throw new CustomException(WebServiceErrorCode.CV_OBJ_NULL_OR_EMPTY , "No results found"); }
            catch(SearchServerTimeoutException se1)
            { throw new CustomException(WebServiceErrorCode.IA_SOLR_SERVER_SERVER_TIMED_OUT , "Search server timed out"); }
            catch(SearchServerException e1)          
            { throw new CustomException(WebServiceErrorCode.IA_SOLR_SERVER_INIT_FAILED, "Failed to reach server " + string.Join( "," , e1.GetFailedSolrHostnames())); }
            catch(System.NotSupportedException le1)
            { throw new CustomException(WebServiceErrorCode.IA_NOT_SUPPORTED, "Current search not supported"); } 
            catch(CustomException)
            { throw; }
            catch(System.Exception e1)
            { throw new CustomException(3001, e1.Message); }        
            // Reached only when init succeeded. Every failure path above throws instead of
            // returning null.
            return iaSearchCriteria;
        }

        /// <summary>
        /// Picks the search servers for a request from the appId list of its first galaxy filter.
        /// With exactly one appId, the servers are looked up for that subclient and written back
        /// into req.listOfCIServer. With more than one, selection goes by cloud through
        /// ensureCIServer, whose result is returned. A null request, or a missing or empty filter
        /// or appId list, throws IA_NO_CLIENTS_ASSOC, so the method never returns false from that
        /// case.
        /// </summary>
        protected bool ensureSearchServer(CVSearchReq req , List<int> clientIds = null )
        {
            bool bSuccess = true;
            if(req != null && req.advSearchGrp?.galaxyFilter?.Count > 0 && req.advSearchGrp.galaxyFilter[0]?.appIdList?.Count == 1)
            {
                int subClientId = req.advSearchGrp.galaxyFilter[0].appIdList[0];
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SearchImpl:ensureSearchServer", 5, String.Format("Server selection will be based on appId [{0}]", subClientId));
                // The request's current server list is wrapped as the entity hint. The true flag
                // asks GetSearchServer to rebuild each search-engine server's full URL.
                List<CIServer> cIServerList = GetSearchServer(subClientId, new CIServers() { listOfCIServer = req.listOfCIServer} , true);
                // An empty list is treated like null, so a subclient with no resolvable server
                // fails here instead of leaving the request without servers.
                if(cIServerList == null || cIServerList.Count == 0)
                {
                    throw new CustomException(WebServiceErrorCode.CV_OBJ_NULL_OR_EMPTY, String.Format("Failed to find server information for subclient [{0}]", subClientId));
                }
                // Overwrites whatever servers the caller supplied, so later search steps see only
                // the servers found for this subclient.
                req.listOfCIServer = cIServerList;
            }
            else if(req != null && req.advSearchGrp?.galaxyFilter?.Count > 0 && req.advSearchGrp.galaxyFilter[0]?.appIdList?.Count > 1)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SearchImpl:ensureSearchServer", 5, "Server selection will be based on cloudId as the request has more than 1 appids");
                bSuccess = ensureCIServer(req);
            }
            else
            {
                throw new CustomException(WebServiceErrorCode.IA_NO_CLIENTS_ASSOC , "Failed to find galaxy filter list for current user");
            }
            return bSuccess;
        }

        /// <summary>
        /// Resolves the servers for a subclient by first looking up its cloud id. An index-server
        /// cloud goes through GetCIServer with the entity hint and also sets the instance field
        /// solrRole. Any other cloud id is looked up as a search-engine cloud, and the entities
        /// argument is not used on that path.
        /// </summary>
        public List<CIServer> GetSearchServer(int appId, CIServers entities, bool ensureFullSolrUrl = false)
        {
            List<CIServer> list = null;
            int cloudID = new dmFastServer().getCloudIdForSubClient(appId);
            if (AnalyticsEngineImpl.IsValidCloud(cloudID))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SearchImpl:GetSearchServer", 5, String.Format("{0} is a index server cloud Id. So fetching the server information based on {1} and its role",cloudID , appId));
                // Writes shared instance state. CompareResults later reads solrRole, so calling
                // this changes which role those searches use.
                solrRole = SearchUtils.GetRoleName(appId);
                list = GetCIServer(appId, cloudID, entities, 0);
            }
            else
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SearchImpl:GetSearchServer", 5, String.Format("{0} is a search engine cloud Id or invalid cloud. Try to find the server information from list of search engines", cloudID ));
                // May return null. The URL rewrite below is skipped in that case and null is
                // returned to the caller.
                list = CIServerImpl.getCIServersByCloudId(cloudID);
                if(list != null && ensureFullSolrUrl)
                {
                    list.ForEach( server => server.cIServerURL = String.Format("http://{0}:{1}/{2}" , server.hostName , server.basePort , GetServerContext( server.version ) ) );
                }
            }
            return list;
        }

        /// <summary>
        /// Maps a server version string, ignoring case, to the URL context path used by
        /// GetSearchServer. An unrecognised or null version yields an empty string, so the built
        /// URL then ends with "/" after the port.
        /// </summary>
        protected string GetServerContext(string version)
        {
            string serverContext = String.Empty;

            if(String.Equals(version , "Solr 1.0" , StringComparison.OrdinalIgnoreCase))    
            {
                serverContext = "solr";
            }
            else if(String.Equals(version , "Solr 1.1" , StringComparison.OrdinalIgnoreCase))
            {
               serverContext = "exie";
            }
            else if(String.Equals(version , "CJKSolr 4.3" , StringComparison.OrdinalIgnoreCase))
            {
                 serverContext = "solr43";
             }
            else if (String.Equals(version, "SolrEntity 1.0", StringComparison.OrdinalIgnoreCase))
            {
                serverContext = "solr/entity";
            }
            return serverContext;
        }

        /// <summary>
        /// Hides the index items that match a search request for one subclient, inside a MethodDiag
        /// keyed by the "Mutex_Central_Index_" prefix. Errors are reported in the response instead
        /// of thrown: a TimeoutException gives CV_OBJ_OP_TIMED_OUT, and anything else gives 3001.
        /// </summary>
        public AppMsg.GenericResp EraseByQuery(DM2ContentIndexingMsg.CVSearchReq eraseReq)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            string sMethodName = "SearchImpl:EraseByQuery";
            try
            {
                // Both ids stay 0 when the request does not carry them. The subclient comes from
                // the first appId of the first galaxy filter, and the cloud from the first listed
                // server.
                int nSubClientId = 0;
                int nCloudID = 0;
                if (eraseReq?.advSearchGrp?.galaxyFilter?[0].appIdList?.Count > 0)
                {
                    nSubClientId = eraseReq.advSearchGrp.galaxyFilter[0].appIdList[0];
                }
                if(eraseReq.listOfCIServer?.Count > 0 )
                {
                    nCloudID = eraseReq.listOfCIServer[0].cloudID;
                }

                try
                {
                    // The response object is handed to MethodDiag. On error a new response object
                    // is returned instead, so whatever MethodDiag holds is not the one the caller
                    // receives.
                    using (new MethodDiag(sMethodName, EdgeOperationType.EraseDeleted, nSubClientId, eraseReq, response, "Mutex_Central_Index_", 300000))
                    {
                        // Servers are looked up afresh from the subclient and cloud ids, with no
                        // entity hint. The criteria is created for the Edge engine type with an
                        // app type of 0.
                        CentralIndexSearchCriteria.Create(nSubClientId, GetCIServer(nSubClientId, nCloudID, (CIServers)null, null),0, false, AppMsg.AnalyticsEngineType.Edge).HideItemsByQuery(eraseReq);
                    }
                }
                catch (TimeoutException te)
                {
                    // The TimeoutException is read as the mutex being held, which is why the
                    // message says another operation is running for this subclient.
                    GlobalInitializer.getLogger().Error(sMethodName, "Mutex timeout for subclient:{0}", nSubClientId);
                    response = new AppMsg.GenericResp();
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                    response.errorMessage = "Another operation is in process for this subclient";
                }
                catch (Exception e)
                {
                    response = new AppMsg.GenericResp();
                    response.errorMessage = e.Message;
                    response.errorCode = 3001;
                    GlobalInitializer.getLogger().logException(sMethodName, e);
                }
            }
            catch (Exception e)
            {
                response = new AppMsg.GenericResp();
                response.errorMessage = e.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sMethodName, e);
            }
            return response;
        }

        /// <summary>
        /// Returns the status of an asynchronous index operation that was stored in the cache under
        /// the given token. The response starts as NoRecordsFound. It is replaced only when the
        /// cached object is a GenericAsyncResp, so a missing token and an entry of another type
        /// both return CV_OBJ_NOT_FOUND.
        /// </summary>
        public AppMsg.GenericAsyncResp GetIndexOperationStatus(string token)
        { 
            AppMsg.GenericAsyncResp response = new AppMsg.GenericAsyncResp() { status = AppMsg.ProcessingStatus.NoRecordsFound};
            try
            {
                object cachedResp = CacheImpl.Get(token);
                if (cachedResp is AppMsg.GenericAsyncResp)
                {
                    // The cached object itself is returned, not a copy.
                    response = cachedResp as AppMsg.GenericAsyncResp;
                }
                else
                {
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_NOT_FOUND;
                    response.errorMessage = "Token " + token + " not present in cache with valid response";
                }
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:GetIndexOperationStatus", 10, string.Format("Indexoperation token [{0}] status = [{1}] error = [{2}] [{3}] ", token, response.status , response.errorCode, response.errorMessage));
            }
            catch (System.Exception e)
            {
                // Status is set back to NoRecordsFound so that a failed lookup never reports a
                // status taken from the cache.
                response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_FAILED;
                response.errorMessage = e.Message;
                response.status = AppMsg.ProcessingStatus.NoRecordsFound;
            }
            return response;
        }   

        /// <summary>
        /// Runs preview retention for one subclient on the index servers chosen by GetIndexServer.
        /// It returns the criteria's own async response on success. On failure it returns the
        /// initial response with the error set: a CustomException keeps its own code, and any other
        /// exception becomes CV_OBJ_OP_FAILED. The request is logged at level 10 and the response
        /// at level 5.
        /// </summary>
        public AppMsg.GenericAsyncResp ProcessCIPreviewRetention(AppMsg.CVCentralIndexItemReq req)
        {
            string sMethodName = "SearchImpl:ProcessCIPreviewRetention";
            AppMsg.GenericAsyncResp response = new AppMsg.GenericAsyncResp();
            LogUtil.LogXMLObject(sMethodName, "Request received", req, (ulong)0, 10);
            try
            {       
                // A null request, a null appId or a subclient id of zero or below all fall to 0
                // here and are rejected with CV_OBJ_INV.
                if((req?.appId?.subclientId ?? 0) <= 0)
                {
                    throw new CustomException(WebServiceErrorCode.CV_OBJ_INV , "Input subclient id is invalid");
                }
                // GetIndexServer may fill in default indexing options on req, and the same req is
                // then passed on to the criteria.
                List<CIServer> indexServer = GetIndexServer(req);
                response = CentralIndexSearchCriteria.Create(req.appId.subclientId, indexServer).ProcessCIPreviewRetention(req);
            } 
            catch (CustomException ce)
            {
                response.errorCode = ce.ErrorCode;
                response.errorMessage = ce.Message;
            }            
            catch(Exception e)
            {
                response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_FAILED;
                response.errorMessage = e.Message;
            }
            LogUtil.LogXMLObject(sMethodName, "Response sent", response, (ulong)0, 5);
            return response;
        }

        /// <summary>
        /// Repairs Exchange indexes for each subclient listed in the request. Only subclients whose
        /// backup set type is unset or File are processed. The first exception stops the whole
        /// loop, so later subclients are not processed, and it is mapped to IA_INVALID_INPUT,
        /// CV_OBJ_OP_TIMED_OUT or 3001.
        /// </summary>
        public AppMsg.GenericResp ProcessExchangeIdxReparation(AppMsg.ExchangeIdxReparationReq req)
        {
            string sMethodName = "SearchImpl:ProcessExchangeIdxReparation";
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            long jobId = 0;
            try
            {
                // A null or empty scInfo is an ArgumentException, which the handler below turns
                // into IA_INVALID_INPUT.
                if(req.scInfo == null || req.scInfo.Count == 0)
                {
                    throw new ArgumentException("SubclientId is missing.");
                }
                // jobId stays 0 unless the request marks it as set.
                if (req.isjobIdSet == true)
                {
                    jobId = req.jobId;
                    GlobalInitializer.getLogger().DebugLvl(sMethodName, 1, "Received JobId {0} reparation request.", jobId);
                }
                foreach(var siInfo in req.scInfo)
                {
                    if (!siInfo.isbackupSetTypeSet || siInfo.backupSetType == AppMsg.ExchangeOnePassBackupsetType.File)
                    {
                        CIServers indexServers = null;
                        // The recovery point comes from the request, not from the subclient, so
                        // when it is set and positive every subclient in the loop is resolved
                        // against the same recovery point. It takes priority over the single-user
                        // mailbox hint.
                        if (req.isrecoveryPointSet && req.recoveryPoint.recoveryPointId > 0)
                        {
                            indexServers = new CIServers()
                            {
                                listOfCIServer = new List<CIServer>()
                                    {
                                        new CIServer()
                                        {
                                            recoveryPointId = req.recoveryPoint.recoveryPointId
                                        }
                                    }
                            };
                        }
                        else if (siInfo?.users?.Count == 1)
                        {
                            // A mailbox hint is used only when the subclient lists exactly one
                            // user. That user's GUID is lower-cased before it is passed on. With
                            // no hint, indexServers stays null and the plain subclient lookup is
                            // used.
                            indexServers = new CIServers()
                            {
                                listOfCIServer = new List<CIServer>()
                                    {
                                        new CIServer()
                                        {
                                            entityType = EntityType.Mailbox,
                                            entityGUID = siInfo.users.First().userGUID.ToLower()
                                        }
                                    }
                            };
                        }
                        // Get the server for subclients.
                        var indexingServerList = GetIndexServer(siInfo.subclientId, indexServers);

                        // Each server is repaired on its own through a one-element list, so a
                        // reparation object only ever sees a single server.
                        foreach (var csInfo in indexingServerList)
                        {
                            var servers = new List<CIServer>();
                            servers.Add(csInfo);
                            ExchangeIdxObjectReparation.Create((AppMsg.ExchangeIdxReparationType)req.reparationType, siInfo, servers, jobId).reparate();
                            // In cloud mode only one server is at present, no need to go for another iteration.
                            if (AnalyticsEngineImpl.IsCloudMode(csInfo.cloudID))
                            {
                                // A cloud-mode server ends the loop after the first reparation for
                                // this subclient. For example, if three servers are returned and
                                // the first is in cloud mode, only that first one is repaired.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is ArgumentException)
                {
                    response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                }
                else if (ex is TimeoutException)
                {
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                }
                else
                {
                    response.errorCode = 3001;
                }
                response.errorMessage = ex.Message;    
                ExchangeIndexLogger.Logger.logException(sMethodName, ex);
            }
            return response;
        }
        /// <summary>
        /// Removes every indexed item for a subclient that no longer exists. The request must carry
        /// a non-zero subclient id for a subclient that is no longer valid. The servers to use are
        /// taken directly from subclientInfo.indexServers, so that member must be present. A null
        /// there ends in the generic 3001 response.
        /// </summary>
        public AppMsg.GenericResp DropSubclientItemsFromIndex(DM2ContentIndexingMsg.SubClientIdxServerInfo subclientInfo)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            string sMethodName = "SearchImpl:DropSubclientItemsFromIndex";
            try
            {
                int subclientId =  subclientInfo?.appId?.subclientId ?? 0;
                if (subclientId == 0)
                {
                    throw new System.ArgumentException("Subclient ID is missing");
                }
                // The check is inverted on purpose for this API: a subclient that is still valid
                // is refused with IA_INVALID_INPUT, so only deleted subclients can be dropped.
                if(new dmClient().IsSubclientValid(subclientId))
                {
                    throw new ArgumentException(String.Format("SubclientID [{0}] is a valid subclient. This API can only be called for deleted subclients" , subclientId ));
                }
                // Builds a one-item request whose only custom property is APPID set to the
                // subclient id. For example, subclient 42 gives the pair "APPID" = "42". The
                // request uses the default indexing options.
                AppMsg.CVCentralIndexItemReq req = new AppMsg.CVCentralIndexItemReq()
                {
                    appId               = new GenericEntity() { subclientId = subclientId},
                    indexItems          = new List<AppMsg.CVCentralIndexItem>()
                                          {
                                            new AppMsg.CVCentralIndexItem()
                                            {
                                                customProperties = new AppMsg.NameValueMaps()
                                                {
                                                    nameValues = new List<AppMsg.NameValueMap>()
                                                    {
                                                        new AppMsg.NameValueMap()
                                                        {
                                                            name = "APPID",
                                                            value = subclientId.ToString()
                                                        }
                                                    }
                                                }
                                            }
                                          },
                    indexingOptions     = SearchUtils.GetDefaultIndexingOption()
                };
                CentralIndexSearchCriteria.Create(subclientId, subclientInfo.indexServers.listOfCIServer).DropSubclientItemsFromIndex(req); 
            }
            catch (System.ArgumentException ae)
            {
                GlobalInitializer.getLogger().Error(sMethodName, ae.Message);
                response = new AppMsg.GenericResp();
                response.errorMessage = ae.Message;
                response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                GlobalInitializer.getLogger().logException(sMethodName, ae);
            }
            catch (Exception e)
            {
                response = new AppMsg.GenericResp();
                response.errorMessage = e.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sMethodName, e);
            }
            return response;
        }

        /// <summary>
        /// Hands Exchange index statistics to the processor chosen by ExchangeIndexStats.Create for
        /// this request. Failures are mapped to IA_INVALID_INPUT for ArgumentException,
        /// CV_OBJ_OP_TIMED_OUT for TimeoutException and 3001 for anything else, with the
        /// exception's message.
        /// </summary>
        public AppMsg.GenericResp processExchangeIdxStatsReq(IndexingMsg.ExchangeIdxStatsReq idxStatReq)
        {
            string sMethodName = "SearchImpl:processExchangeIdxStatsReq";
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            try
            {
                ExchangeIndexStats.Create(idxStatReq).processIdxStats(idxStatReq);
            }
            catch (Exception e)
            {
                if (e is ArgumentException)
                {
                    response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                }
                else if (e is TimeoutException)
                {
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                }
                else
                {
                    response.errorCode = 3001;
                }
                response.errorMessage = e.Message;
                ExchangeIndexLogger.Logger.logException(sMethodName, e);
            }
            return response;
        }


        /// <summary>
        /// Fills index statistics through the populator that BasePopulateIdxStats.Create picks for
        /// the request's app type. Only the app type check reaches the outer ArgumentException
        /// clause. An ArgumentException thrown inside populateIdxStats is caught by the inner
        /// generic clause and reported as 3001.
        /// </summary>
        public AppMsg.GenericResp populateIdxStatsReq(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            string sMethodName = "SearchImpl:populateIdxStatsReq";
            try
            {
                // An app type that is not marked as set, or that is 0, is rejected before any
                // populator is created.
                if (idxDBStatsReq.isappTypeSet == false || idxDBStatsReq.appType == 0)
                {
                    throw new System.ArgumentException("App Type is missing");
                }

                try
                {
                    BasePopulateIdxStats.Create(idxDBStatsReq).populateIdxStats(idxDBStatsReq);
                }
                catch (TimeoutException te)
                {
                    response = new AppMsg.GenericResp();
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                    response.errorMessage = "Another operation is in process for this subclient";
                }
                catch (Exception e)
                {
                    response = new AppMsg.GenericResp();
                    response.errorMessage = e.Message;
                    response.errorCode = 3001;
                    GlobalInitializer.getLogger().logException(sMethodName, e);
                }
            }
            catch (System.ArgumentException ae)
            {
                GlobalInitializer.getLogger().Error(sMethodName, ae.Message);
                response = new AppMsg.GenericResp();
                response.errorMessage = ae.Message;
                response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                GlobalInitializer.getLogger().logException(sMethodName, ae);
            }
            catch (Exception e)
            {
                response = new AppMsg.GenericResp();
                response.errorMessage = e.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sMethodName, e);
            }
            return response;
        }

         /// <summary>
         /// Throws CV_OBJ_INV unless the compare request, its search request and both time ranges
         /// are all present. It returns normally only when all of them are set.
         /// </summary>
         protected void ValidateCompareResultsRequest(PITCompareSearchReq compareReq)
        {
            if(compareReq?.searchReq == null || compareReq?.timeRange1 == null || compareReq?.timeRange2 == null )
            {
                throw new CustomException(WebServiceErrorCode.CV_OBJ_INV,"CompareResults: Invalid input. Timerange missing or search criteria missing");
            }
            return;
        }  
        
        /// <summary>
        /// Accepts the output type as an integer and allows only JSON, COLA or HTML. It then runs a
        /// streamed compare on a new SearchImpl instance, so that instance's own solrRole is used,
        /// not this one's. Values outside the enum and other defined types throw a plain Exception.
        /// </summary>
        public Stream CompareResults( PITCompareSearchReq compareReq , int outType)
        {
            Stream CIResults        = null;
            // Enum.IsDefined rejects integers with no matching enum member before the cast below,
            // so the cast always gives a named output type.
            if(!Enum.IsDefined(typeof(CVExportSearchWriter) , outType))
            {
                throw new Exception(string.Format("Invalid ouput type [{0}]. The value is not defined in CVExportSearchWriter enum" , outType ));
            }
            CVExportSearchWriter exportType  = (CVExportSearchWriter) outType;
            if(exportType ==  CVExportSearchWriter.JSON || exportType == CVExportSearchWriter.COLA || exportType == CVExportSearchWriter.HTML)
            {
            ExportResultsInput exportInput = new ExportResultsInput()
                {
                    outputType      = exportType,
                    streamedMode    = true
                };
                // streamedMode is always true from this path, which decides the branch the other
                // overload takes.
                CIResults = new SearchImpl().CompareResults(compareReq , exportInput);
            }
            else
            {
                throw new Exception(string.Format("Unsupported output type [{0}]" , exportType ));
            }
            return CIResults;                  
        } 

        /// <summary>
        /// Compares search results across the two time ranges of the request and returns them as a
        /// stream. Exceptions are logged and rethrown unchanged. The elapsed time is logged in the
        /// finally block, whether the call succeeds or fails.
        /// </summary>
        public Stream CompareResults( PITCompareSearchReq compareReq , ExportResultsInput exportResultsInput)
        {
            Stream CIResults        = null;
            string eMethodName      = "SearchImpl:CompareResults";
            
            Stopwatch diagnosticsTimer = new Stopwatch();
            diagnosticsTimer.Start();

            try
            {
                LogUtil.LogXMLObject(eMethodName , "Request received" , compareReq , (ulong)0, 5);
                ValidateCompareResultsRequest(compareReq);             
                
                // Preparation must succeed before solrRole is read on the next line to create the
                // crawler criteria.
                if(!prepareForSearch(compareReq.searchReq))
                {
                   throw new CustomException(WebServiceErrorCode.CV_OBJ_NULL_OR_EMPTY , "CompareResults preparation failed.");
                }

                CentralIndexSearchCriteria crawlerSearchCriteria = CentralIndexSearchCriteria.Create(solrRole);

                // Non-streamed output of any type, and streamed JSON or HTML, go through the
                // export criteria, which gets the crawler criteria to work with.
                if(exportResultsInput.streamedMode == false || exportResultsInput.outputType == CVExportSearchWriter.JSON || exportResultsInput.outputType == CVExportSearchWriter.HTML)
                {
                    CompareResultsExportCriteria exportCriteria = new CompareResultsExportCriteria(compareReq , exportResultsInput);
                    exportCriteria.init(compareReq.searchReq , crawlerSearchCriteria);
                    CIResults = exportCriteria.ExportStream();  
                }
                else if(exportResultsInput.outputType == CVExportSearchWriter.COLA)
                {
                    // COLA in streamed mode queries the crawler directly and sets rawMode on the
                    // caller's exportResultsInput object, so the caller sees rawMode as true
                    // afterwards.
                    crawlerSearchCriteria.init(compareReq.searchReq);      
                    exportResultsInput.rawMode = true;
                    CIResults = crawlerSearchCriteria.CompareResults( compareReq , exportResultsInput); 
                }
                else
                {
                    throw new CustomException(WebServiceErrorCode.CV_OBJ_INV , string.Format("Unsupported output type [{0}]" ,  exportResultsInput.outputType )); 
                }
            }
            catch(CustomException ce)
            {
                // CustomException and other exceptions are both logged and rethrown with throw,
                // which keeps the original stack trace.
                LogUtil.getLogger().logException(eMethodName , ce);
                throw ;
            }
            catch(Exception e)
            {
                LogUtil.getLogger().logException(eMethodName , e);
                throw;
            }
            finally
            {
                diagnosticsTimer.Stop();
                GlobalInitializer.getLogger().DebugLvl(eMethodName, 1, "Time taken by CompareResults [{0}]ms", diagnosticsTimer.ElapsedMilliseconds);
            }
            return CIResults;
        }

        /// <summary>
        /// Passes the request straight to AsyncTaskReqHandler.beginTask and returns its response.
        /// </summary>
        public AsyncTaskResp BeginAsyncTask(AsyncTaskReq req)
        {
            return AsyncTaskReqHandler.beginTask(req); 
        }

        /// <summary>
        /// Passes the request straight to AsyncTaskReqHandler.getTaskStatus.
        /// </summary>
        public AsyncTaskResp PollAsyncTaskStatus(AsyncTaskReq req)
        {
            return AsyncTaskReqHandler.getTaskStatus(req);
        }

        /// <summary>
        /// Passes the request straight to AsyncTaskReqHandler.endTask.
        /// </summary>
        public AsyncTaskResp EndAsyncTask(AsyncTaskReq req)
        {
            return AsyncTaskReqHandler.endTask(req);
        }

        /// <summary>
        /// Turns an exception into a CustomException with a matching code, following the same
        /// mapping as GetImportIndexSourceSearchCriteria but returning instead of throwing. The
        /// checks run top to bottom and the first match wins, so a timeout is checked before the
        /// general server exception. A CustomException is returned as it is. Anything unknown gets
        /// CV_OBJ_OP_FAILED with its message wrapped as "Unknown Exception [message]".
        /// </summary>
        protected CustomException GetCustomException(Exception e)
        {
             if(e is Pelvevel.InfoRetrieval.SearchServerTimeoutException)
             {
                 return new CustomException(WebServiceErrorCode.IA_SOLR_SERVER_SERVER_TIMED_OUT , "Search server timed out");
             }
             else if(e is Pelvevel.InfoRetrieval.SolrServerInitializationFailedException || e is Pelvevel.InfoRetrieval.SearchServerException)
             {
                // Host names are read only when the exception is a SearchServerException. For
                // other exceptions e1 is null and the null-conditional call gives null.
                Pelvevel.InfoRetrieval.SearchServerException e1 = e as Pelvevel.InfoRetrieval.SearchServerException;
                return new CustomException( WebServiceErrorCode.IA_SOLR_SERVER_INIT_FAILED , "Failed to reach server " + string.Join( "," , e1?.GetFailedSolrHostnames()));
             }
             else if(e is Pelvevel.InfoRetrieval.NoAssociatedClientsException)
             {
                return new CustomException(WebServiceErrorCode.IA_NO_CLIENTS_ASSOC , "No associated clients");
             }
             else if(e is NoResultsException)
             {
                 return new CustomException( WebServiceErrorCode.CV_OBJ_NULL_OR_EMPTY , "No results found");
             }
             else if(e is System.NotSupportedException)
             {
                 return new CustomException(WebServiceErrorCode.IA_NOT_SUPPORTED, "Current search not supported");
             }
             else if(e is CustomException)
             {
                 return e as CustomException;
             }
             return new CustomException(WebServiceErrorCode.CV_OBJ_OP_FAILED , "Unknown Exception [" + e.Message + "]" );
        }

        /// <summary>
        /// Finds the index servers for a central-index item request and returns GetCIServer's
        /// result for the request's subclient, cloud and core type. When indexingOptions is null,
        /// it writes default options back into the caller's request. A non-blank user GUID becomes
        /// a mailbox hint, and otherwise no hint is passed.
        /// </summary>
        public static List<CIServer> GetIndexServer(AppMsg.CVCentralIndexItemReq req)
        {
            if(req.indexingOptions == null)
            {
                req.indexingOptions = SearchUtils.GetDefaultIndexingOption();
            }
            CIServers server = null;
            if (!string.IsNullOrWhiteSpace(req?.appId?.userGUID))
            {
                server = new CIServers() { listOfCIServer = new List<CIServer>() { new CIServer() { entityGUID = req.appId.userGUID, entityType = EntityType.Mailbox } } };
            }
            string role = Constants.CIEngineRole.EdgeRole;
            // An explicit non-Edge role type decides the role. With Edge, the role is derived from
            // the subclient id instead.
            if(req.roleType != AppMsg.AnalyticsEngineType.Edge)
            {
                role = SearchUtils.GetRoleName(req.roleType);
            }
            else
            {
                role = SearchUtils.GetRoleName(req.appId.subclientId);
            }
            return GetCIServer(req.appId.subclientId , req.cloudId , role , req.indexingOptions.coreType, server, 0);
        }

        /// <summary>
        /// Applies retention rules to a subclient's central index under a MethodDiag with the
        /// "Mutex_Central_Index_" prefix. A timeout becomes CV_OBJ_OP_TIMED_OUT, and other failures
        /// become 3001. A missing appId or a subclient id of 0 is refused with IA_INVALID_INPUT
        /// before the mutex is taken.
        /// </summary>
        public AppMsg.GenericResp ProcessRetentionRules(AppMsg.CVCentralIndexItemReq req)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            string sMethodName = "SearchImpl:ProcessRetentionRules";
            try
            {
                if(req.appId == null || req.appId.subclientId == 0)
                {
                    throw new ArgumentException("Subclient ID is missing");
                }
                using (MethodDiag diag = MethodDiagFactory.CreateMethodDiag(sMethodName, EdgeOperationType.RetentionRules,req.appId.subclientId, req, response, "Mutex_Central_Index_", 1800000))
                {
                    try
                    {
                        // Defaults are set here before GetIndexServer runs, so GetIndexServer's
                        // own default is not used and the primary core is searched.
                        if(req.indexingOptions == null)
                        {
                            req.indexingOptions = new AppMsg.IndexingOptions()
                            {
                                coreType = AppMsg.IndexCoreType.PrimaryCore,
                                increaseTicks = true,
                                versionFlag = (AppMsg.VersionFlags)2
                            };
                        }
                        int appType = req.appId.applicationId;
                        // RoleType has higher priority than SubclientId for fetching index Server.
                        if (req.opType == AppMsg.IndexOperationType.CLEANUP_AGED_INDEXES)
                        {
                            // Because this is thrown inside the inner try, the inner generic
                            // clause catches it, and the caller gets code 3001 with this message
                            // instead of IA_INVALID_INPUT.
                            if(req.roleType == AppMsg.AnalyticsEngineType.Edge)
                            {
                                throw new System.ArgumentException("RoleType is missing");
                            }
                            // Aged-index cleanup works by role, not by subclient, so the criteria
                            // gets subclient 0 and the request's role type. The servers are still
                            // resolved through GetIndexServer with the non-Edge role.
                            CentralIndexSearchCriteria.Create(0, GetIndexServer(req), 0, false,req.roleType).ProcessRetentionRules(req);
                        }
                        else
                        {
                            // Ordinary retention uses the subclient and its application type, with
                            // the engine type left at its default.
                            CentralIndexSearchCriteria.Create(req.appId.subclientId, GetIndexServer(req), appType, false).ProcessRetentionRules(req);
                        }
                    }
                    catch (TimeoutException te)
                    {
                        GlobalInitializer.getLogger().Error(sMethodName, "Mutex timeout for subclient:{0}", req.appId.subclientId);
                        response = new AppMsg.GenericResp();
                        response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                        response.errorMessage = "Another operation is in process for this subclient";
                    }
                    catch (Exception e)
                    {
                        response = new AppMsg.GenericResp();
                        response.errorMessage = e.Message;
                        response.errorCode = 3001;
                        GlobalInitializer.getLogger().logException(sMethodName, e);
                    }
                }
            }
            catch(System.ArgumentException ae)
            {
                GlobalInitializer.getLogger().Error(sMethodName, ae.Message);
                response = new AppMsg.GenericResp();
                response.errorMessage = ae.Message;
                response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                GlobalInitializer.getLogger().logException(sMethodName, ae);
            }
            catch(Exception e)
            {
                response = new AppMsg.GenericResp();
                response.errorMessage = e.Message;
                response.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sMethodName, e);
            }
            return response;            
        }

        /// <summary>
        /// Applies Exchange retention for a subclient, either at a point-in-time recovery point or
        /// for one user's mailbox. It builds a single-server hint and resolves the index servers
        /// from it. Then it runs the processor chosen by BaseExchangeRetention.Create. Failures are
        /// mapped to IA_INVALID_INPUT, CV_OBJ_OP_TIMED_OUT or 3001.
        /// </summary>
        public AppMsg.GenericResp ProcessExchangeIdxRetentionRules(AppMsg.CVExchangeIndexItemReq req)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            CIServers servers = new CIServers();
            CIServer s = new CIServer();
            string sMethodName = "SearchImpl:ProcessExchangeIdxRetentionRules";
            int recoveryPointId = 0;

            try
            {
                if (req.appId == null || req.appId.subclientId == 0)
                {
                    throw new System.ArgumentException("Subclient ID is not set.");
                }
                // A recovery point that is marked as set must carry a non-zero id. Otherwise the
                // request falls through to the mailbox path below.
                if(req.isrecoveryPointSet && req.recoveryPoint.recoveryPointId == 0)
                {
                    throw new System.ArgumentException("Recovery pointId is not set.");
                }
                servers.listOfCIServer = new List<CIServer>();
                // A positive recovery point takes priority, and the mailbox fields are then left
                // unset. The user GUID below is passed as it is, without lower-casing.
                if(req.isrecoveryPointSet && req.recoveryPoint.recoveryPointId > 0)
                {
                    s.recoveryPointId = recoveryPointId = req.recoveryPoint.recoveryPointId;
                    ExchangeIndexLogger.Logger.DebugLvl(sMethodName, 1, "Exchange retention request for the PIT recovery point.");
                }
                else
                {
                    s.entityType = CvEntitiesMsg.EntityType.Mailbox;
                    // Without a recovery point the request must carry a user. A null user leads to
                    // a NullReferenceException, which is reported as 3001.
                    s.entityGUID = req.user.userGUID;
                }
                servers.listOfCIServer.Add(s);          
                var exchRetentionProcessor = BaseExchangeRetention.Create(req, GetIndexServer(req.appId.subclientId, servers));
                
                // At-most one recovery point can be set.
                if(recoveryPointId > 0)
                {
                    exchRetentionProcessor.recoveryPoint = recoveryPointId;
                    exchRetentionProcessor.recoveryTime = Pelvevel.Utils.Helpers.UnixTimeToDateTime((int)req.recoveryPoint.recoveryPointTime);
                }
                exchRetentionProcessor.ApplyRetention(req);
            }
            catch (Exception ex)
            {
                if (ex is ArgumentException)
                {
                    response.errorCode = (int)WebServiceErrorCode.IA_INVALID_INPUT;
                }
                else if (ex is TimeoutException)
                {
                    response.errorCode = (int)WebServiceErrorCode.CV_OBJ_OP_TIMED_OUT;
                }
                else
                {
                     response.errorCode = 3001;
                }
                response.errorMessage = ex.Message;
                ExchangeIndexLogger.Logger.logException(sMethodName, ex);
            }
            return response;
        }
    }
}
