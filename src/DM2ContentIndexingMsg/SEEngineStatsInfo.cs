/*
 * Pairs one Error with a list of SETypeStatsInfo entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEEngineStatsInfo
    {
        public Error error;
        public List<SETypeStatsInfo> typesStats;
    }
}
