/*
 * Wraps a list of data source details; the set flag beside it is independent of the list.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DataSourceDetailsInfoList
    {
        public bool islistofDataSourceDetailsInfoSet;
        public List<DataSourceDetailsInfo> listofDataSourceDetailsInfo;
    }
}
