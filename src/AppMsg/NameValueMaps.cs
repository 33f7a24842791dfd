using System.Collections.Generic;

namespace AppMsg
{
    public class NameValueMaps
    {
        public ListOperationType opType;
        public List<NameValueMap> nameValues;
    }
}
