/*
 * Wraps a list of name value pairs, without an operation type.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMapArray
    {
        public List<NameValueMap> nameValues;
    }
}
