/*
 * Holds a name with one value and a value list; Name and Value expose the fields read-only.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMap
    {
        public string name;
        public string value;
        public List<string> values;

        /// <summary>
        /// True only for a non-null list with at least one entry.
        /// </summary>
        public bool isvaluesSet
        {
            get { return values != null && values.Count > 0; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
        }
    }
}
