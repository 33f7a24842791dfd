/*
 * Pairs a list of route entries with one int federatedDataSourceId.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SEDataSourceRoutesFDS
    {
        public List<SEDataSourceRouteEntry> entries;
        public int federatedDataSourceId;
    }
}
