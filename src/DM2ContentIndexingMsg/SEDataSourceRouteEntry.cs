using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSourceRouteEntry
    {
        public string coreName;
        public SEDataSourceRouteNode routeNode;
        public int attribute;
        public int datasourceId;
        public List<SEDataSourceRouteEntry> entries;
        public SEDataSourceRouteType routeType;
        public string routeValue;
    }
}
