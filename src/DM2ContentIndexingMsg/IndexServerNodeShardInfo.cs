/*
 * Groups an int basePort and clientId, a core name, a list of SearchServerDataStat and an
 * AppMsg.CloudServerType.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class IndexServerNodeShardInfo
    {
        public int basePort;
        public int clientId;
        public string coreName;
        public List<SearchServerDataStat> dataStats;
        public global::AppMsg.CloudServerType serverType;
    }
}
