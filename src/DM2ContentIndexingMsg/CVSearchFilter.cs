/*
 * A filter as field values joined by one operator, with an optional share folder.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchFilter
    {
        public List<FieldValue> filters;
        public IRBooleanOperator interFilterOP;
        public global::DM2ContentIndexingDataContract.ShareFolder shareFolder;
    }
}
