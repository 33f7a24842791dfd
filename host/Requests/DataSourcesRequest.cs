/*
 * Gathers the arguments of the data-source reads, property updates and deletes into one request
 * body for a call, so fields a caller omits keep their defaults of zero, false or null.
 */
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the DatasourceHandler reads, property updates and deletes.</summary>
    public class DataSourcesRequest
    {
        public int datasourceId;
        public int coreId;
        public int cloudId;
        public int type;
        public int summary;
        public SEDSType dsType;
        public string datasourceName;
        public string dsList;
        public bool forceDelete;
        public string propertyName;
        public List<SEProperty> properties;
        public string deleteQuery;
        public bool deleteOnlyDataSourceData;
    }
}
