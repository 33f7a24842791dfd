/*
 * Specialises the index import job for Exchange data, where the import is scoped by subclient
 * instead of by source client. The subclientIds property parses the backedupsubclientids import
 * property on first use, unless the five-argument constructor has already set a single id. Every
 * query, URL and entity lookup uses only its first entry. GetCIServers fetches the content
 * indexing servers for that subclient once and caches them, so GetQueryValue and
 * GetImportSourceUrl, both run during Initialize, share one lookup.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.search;

using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

using CvEntitiesMsg;

using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;

using JobManagerDataContract;

using System;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.sea
{
    public class ImportIndexExchangeJobManager : ImportIndexJobManager
    {
        private List<int> _subclientIds;
        /// <summary>
        /// Filled and cached by GetCIServers; stays null until the first query or URL is built.
        /// </summary>
        List<CIServer> _ciServers;
        protected List<int> subclientIds
        {
            get
            {
                // Parses again whenever the cache is null or empty, so a failed parse is retried
                // on the next read.
                if( !(_subclientIds?.Count > 0) )
                {
                    // Initialize sets importProps before it builds the query, so reading the ids
                    // from GetQueryValue during Initialize finds the properties already loaded.
                    if(!(importProps?.Count > 0))
                    {
                        throw new CustomException((int)ErrorCode.SOLR_SEA_DSC_FAILURE,
                            string.Format("No subclient Ids are available for this datasource: [{0}]", datasourceId));
                    }
                    // Same parsing as the email manager: "5,x,,9" gives [5, 9], and a null
                    // property value gives null, which fails the check below.
                    _subclientIds = importProps["backedupsubclientids"]?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        ?.Select(t => int.TryParse(t, out int parseVal) ? parseVal : 0)
                        ?.Where(c => c > 0)?.ToList();
                    if (!(_subclientIds?.Count > 0))
                    {
                        throw new CustomException((int)ErrorCode.SOLR_SEA_DSC_FAILURE,
                            string.Format("Invalid subclient information stored in datasource: [{0}]'s properties", datasourceId));
                    }
                }
                return _subclientIds;
            }
        }

        /// <summary>
        /// The three-argument base constructor runs Initialize(true), which calls this class's
        /// GetQueryValue and GetImportSourceUrl through the lazy subclientIds property before this
        /// body runs.
        /// </summary>
        public ImportIndexExchangeJobManager(int userId, int datasourceId, int localeId):base(userId, datasourceId,localeId)
        {
        }

        /// <summary>
        /// This constructor chains to the base constructor that takes userId, datasourceId, localeId
        /// and the index server and does not initialize, so Initialize runs once, here. _subclientIds
        /// is set before Initialize because the query and URL builders read it.
        /// </summary>
        public ImportIndexExchangeJobManager(int userId, int datasourceId,int localeId, int indexServerId, int subclientId) 
            : base(userId, datasourceId, localeId, indexServerId)
        {
            if (indexServerId <= 0)
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, string.Format("Invalid index server Id: [{0}]", indexServerId));
            if (subclientId <= 0)
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, string.Format("Invalid subclient Id: [{0}]", subclientId));

            _subclientIds = new List<int>() { subclientId };
            Initialize();
        }

        protected override List<int> GetSubClientIdsList()
        {
            return subclientIds;
        }

        protected override int GetEntityId()
        {
            // Only the owner of the first subclient is used as the entity.
            return (new dmClient()).GetClientIdBySubclient(subclientIds[0], true);
        }

        protected override string GetQueryValue()
        {
            GetCIServers();
            ExchangeIdxSearchCriteria solrCriteria = new ExchangeIdxSearchCriteria(subclientIds[0], _ciServers, false);
            IQueryLayer solrLayer = solrCriteria.GetQueryLayer();
            // The CIJOBID clause takes the builder's SELECT_ALL parameter as its value, and the
            // APPID clause holds the first subclient id; both clauses are then joined with AND.
            var jobId = solrLayer.BuildQuery("CIJOBID", eQueryBuilder.GetSolrParamName(EdiscoveryMappedParams.SELECT_ALL), QueryOperator.OR, false, false);
            var appId = solrLayer.BuildQuery("APPID", subclientIds[0].ToString(), QueryOperator.OR, false, false);      
            return eQueryBuilder.BuildQuery(new List<string> { jobId, appId }, IRBooleanOperator.IROP_AND);
        }
 
        protected override string GetImportSourceUrl()
        {
            string urls = string.Empty;
            GetCIServers();
            // For Box and Drive server types only the first server's URL is used. Any other type
            // joins all URLs with commas, so two servers give "u1,u2".
            urls = (_ciServers[0].serverType == AppMsg.CloudServerType.CLOUD_SERVER_TYPE_BOX || 
                _ciServers[0].serverType == AppMsg.CloudServerType.CLOUD_SERVER_TYPE_DRIVE) ? _ciServers[0].cIServerURL :
                string.Join(",", _ciServers.Select(c=>c.cIServerURL).ToList());
            // An empty result, as when a single chosen server has no URL, stops the import before
            // it starts.
            if (string.IsNullOrEmpty(urls))
            {
                throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, 
                    string.Format("Unable to find ci url for this subclient: [{0}]", subclientIds[0]));
            }
            logger.DebugLvl("ImportIndexExchangeJobManager:GetImportSourceUrl", 10, "Remote urls: [" + urls +"]");        
            return urls;
        }

        private void GetCIServers()
        {
            // Looks up only when nothing is cached, so the two callers during Initialize share one
            // SearchImpl.GetCIServer call.
            if(!(_ciServers?.Count > 0))
            {
                _ciServers = SearchImpl.GetCIServer(subclientIds[0], 0, null, 0);
                // A null or empty server list for the subclient is reported as an invalid source
                // subclient.
                if(!(_ciServers?.Count > 0))
                {
                    throw new CustomException((int)ErrorCode.SERVER_INVALID_PARAMS, 
                        String.Format("Invalid source subclient Id: [{0}]", subclientIds[0]) );
                }
            }
        }
    }
}
