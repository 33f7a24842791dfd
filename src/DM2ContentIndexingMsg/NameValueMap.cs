/*
 * Holds a name with both a single value and a list of values.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class NameValueMap
    {
        public string name;
        public string value;
        public List<string> values;
    }
}
