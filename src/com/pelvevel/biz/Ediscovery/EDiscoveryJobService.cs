/*
 * Holds the data source, acting user and locale given at construction, and starts crawls of that
 * one data source through EdiscoveryHelper on the user's behalf.
 */
using System.Collections.Generic;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    // Crawl jobs of one e-discovery data source.
    internal abstract class EDiscoveryJobService : IEDiscoveryJobService
    {
        private readonly DataSourceInfo datasource;
        private readonly CvEntitiesMsg.UserEntity currentUser;
        private readonly int localeId;

        protected EDiscoveryJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
        {
            this.datasource = datasource;
            this.currentUser = currentUser;
            this.localeId = localeId;
        }

        public AppMsg.GenericResp PerformCrawlOperation(StartCrawlOption crawlOperationType)
        {
            int result = new EdiscoveryHelper(currentUser.userId, localeId).StartCrawl(new List<int> { datasource.dataSourceId }, crawlOperationType);
            // A result of 0 gives an empty message; any other value is returned as the error code,
            // with a message naming the operation and the data source.
            return new AppMsg.GenericResp
            {
                errorCode = result,
                errorMessage = result == 0 ? string.Empty : string.Format("{0} of the crawl of data source [{1}] failed", crawlOperationType, datasource.dataSourceName)
            };
        }
    }
}
