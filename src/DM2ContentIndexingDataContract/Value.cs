/*
 * Wraps a list of string values; FieldValue.fieldValues holds one.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class Value
    {
        public List<string> values;
    }
}
