/*
 * Ties client, cloud, data source and index server ids to a data source list; followScheduleCrawl
 * and isfollowScheduleCrawlSet are independent fields that nothing here keeps in step.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class ClientDatasource
    {
        public int clientId;
        public int cloudId;
        public int datasourceId;
        public int indexServerClientId;
        public bool followScheduleCrawl;
        public bool isfollowScheduleCrawlSet;
        public List<SEDataSource> datasources;
    }
}
