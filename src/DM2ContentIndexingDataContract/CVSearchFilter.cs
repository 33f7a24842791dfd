/*
 * Holds a search filter as a list of field-value pairs.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVSearchFilter
    {
        public List<FieldValue> filters;
    }
}
