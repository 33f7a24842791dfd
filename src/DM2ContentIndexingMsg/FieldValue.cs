/*
 * Describes one field filter by name, GUID, values, sub-options, group type, intra-field operator
 * and caching flag, and can copy itself with a separate values object.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class FieldValue
    {
        public string field;
        public string fieldGuid;
        public Value fieldValues;
        public List<CommonDataItem> filterSubOptions;
        public int groupType;
        public IRBooleanOperator intraFieldOp;
        public bool useCaching;

        /// <summary>A copy whose values can change without touching this filter.</summary>
        public FieldValue Clone()
        {
            // A shallow copy, so filterSubOptions and every other reference field stay shared with
            // this instance.
            FieldValue copy = (FieldValue)MemberwiseClone();
            if (fieldValues != null)
            {
                // Only fieldValues gets its own Clone; when it is null, the copy keeps null.
                copy.fieldValues = fieldValues.Clone();
            }
            return copy;
        }
    }
}
