/*
 * Filters one column by a list of string values, with an ignorePrecise flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class FilterCondition
    {
        public string columnName;
        public bool ignorePrecise;
        public List<string> values;
    }
}
