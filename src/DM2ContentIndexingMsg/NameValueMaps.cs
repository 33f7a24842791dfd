/*
 * Wraps a list of NameValueMap entries in one object.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class NameValueMaps
    {
        public List<NameValueMap> nameValues;
    }
}
