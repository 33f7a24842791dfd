/*
 * A filter condition: the field to match and its allowed values.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class FilteredBrowseCriteriaValue
    {
        public FilteredBrowseField field;
        public List<string> values;
    }
}
