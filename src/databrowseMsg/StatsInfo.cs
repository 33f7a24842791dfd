/*
 * Statistics for one field: the response fields, its groupings and overall statistics.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class StatsInfo
    {
        public string statsField;
        public List<string> responseFields;
        public List<StatsGroup> statsGroup;
        public Statistics statistics;
    }
}
