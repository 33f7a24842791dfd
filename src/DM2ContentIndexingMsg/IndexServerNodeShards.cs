/*
 * Wraps a list of IndexServerNodeShardInfo entries in one object.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class IndexServerNodeShards
    {
        public List<IndexServerNodeShardInfo> shardInfo;
    }
}
