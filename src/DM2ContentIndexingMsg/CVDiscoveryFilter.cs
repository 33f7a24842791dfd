/*
 * A filter as a list of field values joined by one boolean operator, with a filter type and a
 * mode.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVDiscoveryFilter
    {
        public List<FieldValue> filters;
        public DiscoveryFilterTypes filterType;
        public IRBooleanOperator interFilterOP;
        public DiscoveryOptions mode;
    }
}
