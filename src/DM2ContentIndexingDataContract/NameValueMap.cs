/*
 * A name with one value, a list of values and an isvalueSet flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class NameValueMap
    {
        public bool isvalueSet;
        public string name;
        public string value;
        public List<string> values;
    }
}
