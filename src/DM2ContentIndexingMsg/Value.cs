/*
 * Holds a string value list with range and moniker bools and a ValueType; Clone gives a copy whose
 * list can change alone.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class Value
    {
        public bool isMoniker;
        public bool isRange;
        public ValueType valtype;
        public List<string> values;

        internal Value Clone()
        {
            // MemberwiseClone is shallow, so the copy shares the same valtype object and its
            // modifiers; only the values list is rebuilt below, and a null list stays null.
            Value copy = (Value)MemberwiseClone();
            if (values != null)
            {
                copy.values = new List<string>(values);
            }
            return copy;
        }
    }
}
