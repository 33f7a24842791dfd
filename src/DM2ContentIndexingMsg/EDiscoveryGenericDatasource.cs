/*
 * Wraps a list of data sources, which is null until assigned.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class EDiscoveryGenericDatasource
    {
        public List<SEDataSource> datasources;
    }
}
