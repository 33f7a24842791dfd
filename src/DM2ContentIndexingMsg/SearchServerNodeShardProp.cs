/*
 * Wraps IndexServerNodeShardInfo entries, the same shape as IndexServerNodeShards.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchServerNodeShardProp
    {
        public List<IndexServerNodeShardInfo> shardInfo;
    }
}
