/*
 * Forms a tree: each entry holds its route fields and a list of child entries of the same type,
 * nested to any depth.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSourceRouteEntry
    {
        public int attribute;
        public string coreName;
        public int datasourceId;
        public List<SEDataSourceRouteEntry> entries;
        public SEDataSourceRouteNode routeNode;
        public SEDataSourceRouteType routeType;
        public string routeValue;
    }
}
