/*
 * Holds a list of name-value maps.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class NameValueMaps
    {
        public List<NameValueMap> nameValues;
    }
}
