/*
 * Wraps one list of strings as a parameter's values.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchParamValues
    {
        public List<string> values;
    }
}
