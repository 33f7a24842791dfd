/*
 * Content indexing job settings: the data source and operation, analytics flags, data and crawl
 * types, the clients and index server, a client group, and browse options.
 */
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class ContentIndexingOption
    {
        /// <summary>
        /// operationType is a plain int, not one of this namespace's enums.
        /// </summary>
        public int dataSourceId, operationType;
        public bool fileAnalytics, subClientBasedAnalytics, reanalyze, onlineCrawlJob, dbAnalytics;
        public DataType idaType;
        public CrawlType crawlType;
        public List<CvEntitiesMsg.ClientEntity> clients;
        public CvEntitiesMsg.ClientEntity indexServer;
        public CvEntitiesMsg.ClientGroupEntity clientGroupEntity;
        public databrowseMsg.BrowseRequest browseOptions;
    }
}
